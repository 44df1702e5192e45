using System;
using System.Collections.Generic;
using System.Threading;
using Valmebex.Communications.FTP.Http;
using static Valmebex.Communications.FTP.ZallaTix;

namespace Valmebex.Communications.FTP
{
	/// <summary>
	/// Polls each server on its own FtpTimer: every /&lt;LoggerType&gt;/&lt;Serial&gt;/ folder is searched
	/// for logger files (logdata, alarm, alarm-clear, eco alarm), each file is read into its Cache
	/// and handed over through NewFileReceived; once the listener calls NotifyComplete the file
	/// is deleted from the server.
	/// </summary>
	public class FtpDownload
	{
		#region Delegates and Events

		public delegate void FilesToDownloadEventHandler(object sender, int fileCount);

		public delegate List<ZallaTixStorage> FindFilesDelegate(FtpOverHttpClient client, string a_strLoggerType, string a_strSerialNumber, DateTime a_dtMin, DateTime a_dtMax);

		public event EventHandler<FileRecievedEventArgs> NewFileReceived;

		public event ErrorOccurredEventHandler ErrorOccurred;

		/// <summary>
		/// The number of files found on a server, raised once per check before they are read.
		/// </summary>
		public event FilesToDownloadEventHandler FilesToDownload;

		public event MessageLog MessageLog;

		#endregion Delegates and Events

		#region Members

		private readonly object m_Lock = new object();
		private List<FtpTimer> m_FtpTimers = new List<FtpTimer>();
		private List<ZallaTixStorage> m_Undeletable = new List<ZallaTixStorage>();
		private volatile bool m_Stop = true;

		#endregion Members

		public FtpDownload(TimeSpan a_tsCheckDelay, List<ConnectionSettings> a_lstClientSettings)
		{
			CreateTimers(a_tsCheckDelay, a_lstClientSettings);
		}

		/// <summary>
		/// One timer per server.
		/// </summary>
		public List<FtpTimer> FtpTimers
		{
			get { lock (m_Lock) return new List<FtpTimer>(m_FtpTimers); }
		}

		#region Public Methods

		public void Start()
		{
			m_Stop = false;
			foreach (FtpTimer timer in FtpTimers)
				timer.Start();
		}

		public void Stop()
		{
			m_Stop = true;
			foreach (FtpTimer timer in FtpTimers)
				timer.Stop();
		}

		/// <summary>
		/// Drops the old timers and polls the servers and interval of the new settings.
		/// </summary>
		public void Restart(FtpSettings a_FtpSettings)
		{
			Stop();
			foreach (FtpTimer timer in FtpTimers)
				timer.Timer.Dispose();
			CreateTimers(a_FtpSettings.Interval, a_FtpSettings.ClientSettings);
			Start();
		}

		#endregion Public Methods

		#region Private Methods

		private void CreateTimers(TimeSpan a_tsInterval, List<ConnectionSettings> a_lstClientSettings)
		{
			lock (m_Lock)
			{
				m_FtpTimers = a_lstClientSettings.ConvertAll(settings =>
				{
					FtpTimer timer = new FtpTimer(settings, null, a_tsInterval);
					timer.Timer = new Timer(TimerCallback, timer, Timeout.Infinite, Timeout.Infinite);
					return timer;
				});
			}
		}

		private void TimerCallback(object state)
		{
			FtpTimer timer = (FtpTimer)state;
			timer.IsRunning = true;
			try
			{
				CheckServer((HttpFtpClientSettings)timer.FtpSetup);
			}
			catch (Exception ex)
			{
				FireError(Language.srErrorOccuredOnAutoDownload, timer.FtpSetup, ex);
			}
			finally
			{
				timer.IsRunning = false;
				// The timer fires once; the next check is scheduled only while this timer is current.
				if (!m_Stop && FtpTimers.Contains(timer))
					timer.Restart();
			}
		}

		private void CheckServer(HttpFtpClientSettings a_Settings)
		{
			client_MessageLog(a_Settings, FtpClient.MessageState.Info, DateTime.Now, string.Format("{0} {1}", Language.srStartCheckingServer, a_Settings.ServerName));
			FtpOverHttpClient client = new FtpOverHttpClient(a_Settings);
			client.MessageLog += client_MessageLog;
			try
			{
				if (!client.Connect(0))
				{
					FireError(Language.srFailedToConnect, a_Settings, client.GetLastException());
					return;
				}
				// Logger type folders at the root, serial number folders inside them; each serial
				// folder is searched by an FtpDownloadCallback on the thread pool.
				List<FtpDownloadCallback> searches = new List<FtpDownloadCallback>();
				foreach (ZallaTixStorage typeFolder in ListFolders(client, "/"))
				{
					foreach (ZallaTixStorage serialFolder in ListFolders(client, typeFolder.FullPath))
					{
						FtpDownloadCallback search = new FtpDownloadCallback(new ManualResetEvent(false), client, typeFolder.Name, serialFolder.Name, DateTime.MinValue, DateTime.MaxValue);
						search.FindFilesDelegate = FindFiles;
						searches.Add(search);
						ThreadPool.QueueUserWorkItem(search.ThreadPoolCallback);
					}
				}
				List<ZallaTixStorage> files = new List<ZallaTixStorage>();
				foreach (FtpDownloadCallback search in searches)
				{
					search.DoneEvent.WaitOne();
					if (search.FilesToDownload != null)
						files.AddRange(search.FilesToDownload);
				}
				if (FilesToDownload != null)
					FilesToDownload(this, files.Count);
				foreach (ZallaTixStorage file in files)
				{
					if (m_Stop)
						break;
					Download(client, file);
				}
			}
			finally
			{
				client.Close();
				client.MessageLog -= client_MessageLog;
			}
		}

		/// <summary>
		/// The sub-folders of a_strPath, less the server's own folders (global_outbox, Unresolved).
		/// </summary>
		private List<ZallaTixStorage> ListFolders(FtpOverHttpClient client, string a_strPath)
		{
			List<ZallaTixStorage> listing = client.ListDirectory<ZallaTixStorage>(a_strPath);
			if (listing == null)
			{
				FireError(string.Format("{0}: {1}", Language.srFailedToList, a_strPath), client.Settings, client.GetLastException());
				return new List<ZallaTixStorage>();
			}
			return listing.FindAll(item => item.IsDirectory && !FtpManager.FtpSystemFolders.Contains(item.Name));
		}

		/// <summary>
		/// The logger files in /a_strLoggerType/a_strSerialNumber/, each given the folder's
		/// Details.txt (site details) when there is one. The date range is not applied: the one
		/// search FtpDownload runs, the automatic check, asks for every file (MinValue to MaxValue).
		/// </summary>
		private List<ZallaTixStorage> FindFiles(FtpOverHttpClient client, string a_strLoggerType, string a_strSerialNumber, DateTime a_dtMin, DateTime a_dtMax)
		{
			string folder = FtpClient.FormatPath(new string[] { a_strLoggerType, a_strSerialNumber });
			List<ZallaTixStorage> listing = client.ListDirectory<ZallaTixStorage>(folder);
			if (listing == null)
			{
				FireError(string.Format("{0}: {1}", Language.srFailedToList, folder), client.Settings, client.GetLastException());
				return null;
			}
			List<ZallaTixStorage> files = listing.FindAll(item => !item.IsDirectory && IsLoggerFile(item.Name) && !IsUndeletable(item));
			ZallaTixStorage details = listing.Find(item => !item.IsDirectory && item.Name.Equals(item.DetailsName, StringComparison.OrdinalIgnoreCase));
			if (details != null && files.Count > 0)
			{
				if (client.Retrieve(details))
					files.ForEach(file => file.AddDetails(details.GetData()));
				else
					FireError(string.Format("{0}: {1}", Language.srFailedToRetrieve, details.FullPath), client.Settings, client.GetLastException());
			}
			return files;
		}

		private static bool IsLoggerFile(string a_strName)
		{
			string name = a_strName.ToUpperInvariant();
			return name.Contains(LOGDATA.ToUpperInvariant()) || name.Contains(ALARM) || name.Contains(ALMCLR) || name.Contains(ALMECO);
		}

		/// <summary>
		/// A file handed over before whose delete failed is not handed over again.
		/// </summary>
		private bool IsUndeletable(ZallaTixStorage a_File)
		{
			lock (m_Lock)
				return m_Undeletable.Exists(file => file.Equals(a_File) && file.ClientSettings.Equals(a_File.ClientSettings));
		}

		/// <summary>
		/// Reads the file, hands it over, waits until the listener has finished with it and deletes
		/// it from the server.
		/// </summary>
		private void Download(FtpOverHttpClient client, ZallaTixStorage a_File)
		{
			EventHandler<FileRecievedEventArgs> handler = NewFileReceived;
			if (handler == null)
				return;
			if (!client.Retrieve(a_File))
			{
				FireError(string.Format("{0}: {1}", Language.srFailedToDownload, a_File.FullPath), client.Settings, client.GetLastException());
				return;
			}
			FileRecievedEventArgs args = new FileRecievedEventArgs(done => done.WaitHandle.Set(), a_File, new ManualResetEvent(false), true);
			args.Client = client;
			handler(this, args);
			// A file the listener has not finished with when the download stops stays on the server.
			while (!args.WaitHandle.WaitOne(500))
			{
				if (m_Stop)
					return;
			}
			if (!client.Delete(a_File.FullPath))
			{
				lock (m_Lock)
					m_Undeletable.Add(a_File);
				FireError(string.Format("{0}: {1}", Language.srFailedToDelete, a_File.FullPath), client.Settings, client.GetLastException());
			}
		}

		private void FireError(string a_strMessage, FtpClientSettings a_Settings, Exception ex)
		{
			if (ErrorOccurred != null)
				ErrorOccurred(this, FtpMessage.CreateError(a_strMessage, ex, a_Settings));
		}

		private void client_MessageLog(FtpClientSettings settings, FtpClient.MessageState state, DateTime dt, string message)
		{
			if (MessageLog != null)
				MessageLog(MessageLogSession.DownloadAuto, settings, state, dt, message);
		}

		#endregion Private Methods
	}
}
