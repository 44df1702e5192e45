/*
 * Carries one downloaded file from the download side to its consumers, along with a wait handle,
 * an automatic-download flag and the client that fetched it. NotifyComplete runs the callback
 * given at construction. FtpManager calls it once the file has been handed to listeners and
 * removed from its queue.
 */
using Valmebex.Communications.FTP.Http;
using System;
using System.Threading;

namespace Valmebex.Communications.FTP
{
	public class FileRecievedEventArgs : EventArgs, IDisposable
	{
		#region Members (2)

		// other member variables
		private bool m_Disposed = false;
		private Action<FileRecievedEventArgs> m_Callback;

		#endregion Members

		#region Properties (4)

		public ZallaTixStorage File { get; private set; }

		public ManualResetEvent WaitHandle { get; private set; }

		public bool IsAutomaticDownload { get; private set; }

		public FtpOverHttpClient Client { get; set; }

		#endregion Properties

		#region Constructors (1)

		public FileRecievedEventArgs(Action<FileRecievedEventArgs> completedCallback, ZallaTixStorage a_file, ManualResetEvent a_waitHandle, bool isAutoDownload)
		{	
			WaitHandle = a_waitHandle;
			File = a_file;
			IsAutomaticDownload = isAutoDownload;
			m_Callback = completedCallback;
		}

		~FileRecievedEventArgs()
		{
			if (!m_Disposed)
				Dispose();
		}

		#endregion Constructors

		#region Methods (2)

		// Public Methods (2) 

		public void NotifyComplete()
		{
			// A null callback is allowed; completion then signals nothing.
			if (m_Callback != null)
				m_Callback(this);
		}

		public void Dispose()
		{
		}

		#endregion Methods
	}
}
