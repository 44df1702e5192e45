/*
 * Coordinates FTP download and upload. Events that FtpDownload and FtpUpload raise on their own
 * threads are put on queues. Three dedicated threads replay them to this class's listeners: one
 * for automatic downloads, one for manual downloads and one for errors. StartAll creates the
 * threads and starts the downloader, while Shutdown stops both workers, signals the loops to end,
 * disposes the queues and unhooks the handlers. Restart picks between the two from the settings,
 * and uploads run synchronously on the caller's thread through FtpUpload.
 */
using Valmebex.CommonStuff;
using DalleRex.CommonData;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using static Valmebex.Communications.FTP.ZallaTix;

namespace Valmebex.Communications.FTP
{
	public class FtpManager
	{
		#region Events (5)

		/// <summary>
		///  Fired when a file has been received.
		/// </summary>
		public event FileReceivedEventHandler NewFileReceived;

		/// <summary>
		///  Fired when an error occurs
		/// </summary>
		public event ErrorOccurredEventHandler ErrorOccurred;
		
		/// <summary>
		/// Fired when files are to be downloaded
		/// </summary>
		public event FtpDownload.FilesToDownloadEventHandler FilesToDownload;

		/// <summary>
		/// Fired when a file has been received that was a manual download
		/// </summary>
		public event ManualDownloadFileReceivedEventHandler ManualDownloadFileReceived;

		public event MessageLog MessageLog;
		#endregion Events

		#region Members (11)

		private ThreadMessageQueue<ZallaTixStorage> m_UploadQueue = new ThreadMessageQueue<ZallaTixStorage>();
		/// <summary>
		/// The download, manual-download and error queues are disposed by Shutdown and recreated by
		/// StartAll, so references to them must not be kept across a restart.
		/// </summary>
		private ThreadMessageQueue<FileRecievedEventArgs> m_DownloadQueue = new ThreadMessageQueue<FileRecievedEventArgs>();
		private ThreadMessageQueue<ZallaTixStorage> m_ManualDownloadQueue = new ThreadMessageQueue<ZallaTixStorage>();
		private ThreadMessageQueue<FtpMessage> m_ErrorQueue = new ThreadMessageQueue<FtpMessage>();
		private FtpDownload m_FtpDownload;
		private FtpUpload m_FtpUpload;
		private Thread m_ErrorThread;
		private Thread m_AutoFileReceived;
		private Thread m_ManualFileReceived;
		/// <summary>
		/// Set by Shutdown; each listener loop tests it only after handling an item, so it finishes
		/// its current iteration first.
		/// </summary>
		private bool m_Exit;
		/// <summary>
		/// True between StartAll and Shutdown; while set, StartAll returns at once.
		/// </summary>
		public bool m_Connected = false;

		#endregion Members

		#region Constructors (1)

		public FtpManager(TimeSpan a_tsCheckDelay, List<ConnectionSettings> a_lstClientSettings)
		{
			m_FtpDownload = new FtpDownload(a_tsCheckDelay, a_lstClientSettings);
			// Shutdown removes these same handlers and StartAll adds them again after a shutdown,
			// so any change here must be mirrored in both.
			m_FtpDownload.NewFileReceived += new EventHandler<FileRecievedEventArgs>(m_FtpDownload_NewFileReceived);
			m_FtpDownload.ErrorOccurred += new ErrorOccurredEventHandler(m_Ftp_ErrorOccurred);
			m_FtpDownload.FilesToDownload += new FtpDownload.FilesToDownloadEventHandler(m_FtpDownload_FilesToDownload);
			m_FtpDownload.MessageLog += new MessageLog(m_Ftp_MessageLog);

			m_FtpUpload = new FtpUpload();
			m_FtpUpload.ErrorOccurred += new ErrorOccurredEventHandler(m_Ftp_ErrorOccurred);
			m_FtpUpload.MessageLog += new MessageLog(m_Ftp_MessageLog);
		}

		#endregion Constructors

		#region Properties (2)

		public FtpDownload FtpDownload
		{
			get { return m_FtpDownload; }
		}

        public static List<string> FtpSystemFolders {
            get {
                // A new list is built on every call, so a caller may modify it without affecting
                // others.
                return new List<string>() { "global_outbox", "Unresolved", ".", ".." };
            }
        }
        #endregion Properties

        #region Methods (15)

		// Private Methods (8) 

		private void m_Ftp_ErrorOccurred(object sender, FtpMessage error)
		{
			m_ErrorQueue.Put(error);
		}

		private void m_FtpDownload_NewFileReceived(object sender, FileRecievedEventArgs args)
		{
			// Manual downloads queue only the file, so NotifyComplete is never called for them.
			// Automatic ones queue the whole args, so their completion callback runs after
			// listeners have seen the file.
			if (args.File.IsManualDownload)
				m_ManualDownloadQueue.Put(args.File);
			else
				m_DownloadQueue.Put(args);
		}

		private void m_FtpDownload_FilesToDownload(object sender, int fileCount)
		{
			if (FilesToDownload != null)
				FilesToDownload(sender, fileCount);
		}

		private void m_Ftp_MessageLog(MessageLogSession session, FtpClientSettings settings, FtpClient.MessageState state, DateTime dt, string message)
		{
			if (MessageLog != null)
				MessageLog(session, settings, state, dt, message);
		}

		private void client_MessageLog(FtpClientSettings settings, FtpClient.MessageState state, DateTime dt, string message)
		{
			if (MessageLog != null)
				MessageLog(MessageLogSession.DownloadAuto, settings, state, dt, message);
		}

		/// <summary>
		/// Loop for the automatic-download thread. Each queued args raises NewFileReceived with its
		/// file, and a listener exception becomes an error message. The item is then removed and
		/// its callback notified. A null item ends the loop.
		/// </summary>
		private void FtpFileReceived()
		{
			ZallaTixStorage file = null;
			do
			{
				// Peek leaves the item queued until the listener returns; Get then removes it
				// whether or not the listener threw, so a failing item is not tried again.
				FileRecievedEventArgs args = m_DownloadQueue.Peek(true);
				try
				{
					if (args == null)
						break;

					file = args.File;
					if (file != null)
					{
						if (NewFileReceived != null)
							NewFileReceived(this, file);
					}
				}
				catch (Exception ex)
				{
					m_ErrorQueue.Put(FtpMessage.CreateError(string.Format("{0}: {1}", Language.srFailedToRetrieve, file.FullPath), ex, file.ClientSettings));
				}
				finally
				{
					if (args != null)
					{
						m_DownloadQueue.Get(true);
						args.NotifyComplete();
					}
				}
			} while (!m_Exit);
		}

		/// <summary>
		/// Loop for the manual-download thread. Each file is removed first, then raised through
		/// NewFileReceived and after that ManualDownloadFileReceived. Files whose IsManualDownload
		/// flag is false are dropped.
		/// </summary>
		private void FtpFileReceivedManually()
		{
			ZallaTixStorage file = null;
			do
			{
				try
				{
					file = m_ManualDownloadQueue.Get(true);
					if (file != null && file.IsManualDownload)
					{
						if (NewFileReceived != null)
							NewFileReceived(this, file);
						if (ManualDownloadFileReceived != null)
							ManualDownloadFileReceived(this, file);
					}
				}
				catch (Exception ex)
				{
					m_ErrorQueue.Put(FtpMessage.CreateError(string.Format("{0}: {1}", Language.srFailedToRetrieve, file.FullPath), ex, file.ClientSettings));
				}
			} while (!m_Exit);
		}

		/// <summary>
		/// Loop for the error thread; ErrorOccurred is raised only here, so its listeners run on
		/// this one thread.
		/// </summary>
		private void FtpErrorOccurred()
		{
			FtpMessage message = null;
			do
			{
				message = m_ErrorQueue.Get(true);
				if (message != null && ErrorOccurred != null)
					ErrorOccurred(this, message);
			} while (!m_Exit);
		}

		// Public Methods (7) 

		public void StartAll()
		{
			if (m_Connected)
				return;

			// After a Shutdown the queues were disposed and the handlers unhooked, so both are
			// restored before any thread starts.
			if (m_Exit)
			{
				m_ManualDownloadQueue = new ThreadMessageQueue<ZallaTixStorage>();
				m_DownloadQueue = new ThreadMessageQueue<FileRecievedEventArgs>();
				m_ErrorQueue = new ThreadMessageQueue<FtpMessage>();

				m_FtpDownload.NewFileReceived += new EventHandler<FileRecievedEventArgs>(m_FtpDownload_NewFileReceived);
				m_FtpDownload.ErrorOccurred += new ErrorOccurredEventHandler(m_Ftp_ErrorOccurred);
				m_FtpDownload.FilesToDownload += new FtpDownload.FilesToDownloadEventHandler(m_FtpDownload_FilesToDownload);
				m_FtpDownload.MessageLog += new MessageLog(m_Ftp_MessageLog);

				m_FtpUpload.ErrorOccurred += new ErrorOccurredEventHandler(m_Ftp_ErrorOccurred);
				m_FtpUpload.MessageLog += new MessageLog(m_Ftp_MessageLog);
			}

			m_Exit = false;
			m_Connected = true;

			// A thread is replaced only once it has ended, so a loop still finishing its last item
			// is not started twice.
			if (m_ErrorThread == null || !m_ErrorThread.IsAlive)
			{
				m_ErrorThread = new Thread(new ThreadStart(FtpErrorOccurred));
				m_ErrorThread.Name = "Ftp Error Reporting";
				m_ErrorThread.Start();
			}

			if (m_AutoFileReceived == null || !m_AutoFileReceived.IsAlive)
			{
				m_AutoFileReceived = new Thread(new ThreadStart(FtpFileReceived));
				m_AutoFileReceived.Name = "Ftp Download (Auto)";
				m_AutoFileReceived.Start();
			}

			if (m_ManualFileReceived == null || !m_ManualFileReceived.IsAlive)
			{
				m_ManualFileReceived = new Thread(new ThreadStart(FtpFileReceivedManually));
				m_ManualFileReceived.Name = "Ftp Download (Manual)";
				m_ManualFileReceived.Start();
			}

			m_FtpDownload.Start();
		}

		public void Shutdown()
		{
			m_ErrorQueue.Put(FtpMessage.CreateReport(Language.srStartShutdown));
			m_FtpDownload.Stop();
			m_FtpUpload.Stop = true;
			m_Exit = true;
			m_Connected = false;

			m_ManualDownloadQueue.Dispose();
			m_DownloadQueue.Dispose();
			m_ErrorQueue.Dispose();

			// Removing a fresh delegate instance works because delegates compare equal by target
			// and method.
			m_FtpDownload.NewFileReceived -= new EventHandler<FileRecievedEventArgs>(m_FtpDownload_NewFileReceived);
			m_FtpDownload.ErrorOccurred -= new ErrorOccurredEventHandler(m_Ftp_ErrorOccurred);
			m_FtpDownload.FilesToDownload -= new FtpDownload.FilesToDownloadEventHandler(m_FtpDownload_FilesToDownload);
			m_FtpDownload.MessageLog -= new MessageLog(m_Ftp_MessageLog);

			m_FtpUpload.ErrorOccurred -= new ErrorOccurredEventHandler(m_Ftp_ErrorOccurred);
			m_FtpUpload.MessageLog -= new MessageLog(m_Ftp_MessageLog);
		}

		public void Restart(FtpSettings a_FtpSettings)
		{
			// Disabled settings always lead to Shutdown, even when already stopped.
			if (!a_FtpSettings.IsEnabled)
			{
				Shutdown();
				return;
			}

			// When running, only the downloader receives the new settings; otherwise StartAll is
			// called and a_FtpSettings is not passed on.
			if (m_Connected)
				m_FtpDownload.Restart(a_FtpSettings);
			else
				StartAll();
		}

		public void ClearManualDownloadQueue()
		{
			m_ManualDownloadQueue.Clear();
		}

		public bool Upload(FtpClientSettings selectedSettings, List<FTPMessage> messages, string loggerDirectory)
		{
			return m_FtpUpload.SendMessages(selectedSettings, messages, loggerDirectory);
		}

		/// <summary>
		/// Looks for an entry whose server name equals serverUri.ToString() and whose user name and
		/// password match exactly. With no match, a new ConnectionSettings is built and returned
		/// without being added to list.
		/// </summary>
		public static ConnectionSettings FindServer(Uri serverUri, NetworkCredential credentials, List<ConnectionSettings> list)
		{
			ConnectionSettings server = null;
			server = list.Find(settings =>
				settings.ServerName == serverUri.ToString() &&
				settings.Credentials.UserName == credentials.UserName &&
				settings.Credentials.Password == credentials.Password);

			if (server == null)
				server = new ConnectionSettings(serverUri.ToString(), new Uri("http://localhost"), credentials);

			return server;
		}

		/// <summary>
		/// Uses the first timer whose FtpSetup equals the given settings. A running timer sets
		/// isRunning and returns true at once. An idle one is restarted with 1000 and the result of
		/// that restart is returned. With no matching timer the result is false and isRunning stays
		/// false.
		/// </summary>
		public bool ForceNewDataCheck(FtpClientSettings ftpClientSettings, out bool isRunning)
		{
			isRunning = false;
			foreach (FtpTimer timer in m_FtpDownload.FtpTimers)
			{
				if (timer.FtpSetup.Equals(ftpClientSettings))
				{
					isRunning = timer.IsRunning;
					if (isRunning)
						return true;
					return timer.Restart(1000);
				}
			}
			return false;
		}

		#endregion Methods
	}
}
