/*
 * Runs one file search as a work item. The assigned find delegate is called with the client,
 * logger type, serial number and time range given at construction, and its result is kept in
 * FilesToDownload. DoneEvent is then set so a waiting thread knows the work is over.
 * FindFilesDelegate must be assigned before the callback runs, or no search takes place.
 */
using System.Collections.Generic;
using System.Threading;

namespace Valmebex.Communications.FTP
{
	public class FtpDownloadCallback
	{
		#region Members (7)

		// other member variables
		private FtpDownload.FindFilesDelegate m_FindFilesDelegate;
		private Http.FtpOverHttpClient m_FtpClient;
		private string m_strSerialNumber;
		private string m_strLoggerType;
		private System.DateTime m_dtMin;
		private System.DateTime m_dtMax;
		private List<ZallaTixStorage> m_filesToDownload;

		#endregion Members

		#region Properties (3)

		public FtpDownload.FindFilesDelegate FindFilesDelegate
		{
			get { return m_FindFilesDelegate; }
			set { m_FindFilesDelegate = value; }
		}

		// Used to notify that all work is done
		public ManualResetEvent DoneEvent { get; private set; }

		public List<ZallaTixStorage> FilesToDownload
		{
			get { return m_filesToDownload; }
		}

		#endregion Properties

		#region Constructors (1)

		public FtpDownloadCallback(ManualResetEvent a_DoneEvent, Http.FtpOverHttpClient client, string a_strLoggerType, string a_strSerialNumber, System.DateTime a_dtStart, System.DateTime a_dtEnd)
		{
			m_FtpClient = client;
			m_strLoggerType = a_strLoggerType;
			m_strSerialNumber = a_strSerialNumber;
			m_dtMin = a_dtStart;
			m_dtMax = a_dtEnd;		
			DoneEvent = a_DoneEvent;
		}

		#endregion Constructors

		#region Methods (1)

		// Public Methods (1) 

		public void ThreadPoolCallback(object threadContext)
		{

			try
			{
				if (null != this.m_FindFilesDelegate)
				{
					m_filesToDownload = m_FindFilesDelegate(m_FtpClient, this.m_strLoggerType, this.m_strSerialNumber, this.m_dtMin, this.m_dtMax);
				}
			}
			finally
			{
				// Set in finally so a waiter is released even when the delegate throws or is
				// unassigned; FilesToDownload then stays null and any exception still propagates.
				DoneEvent.Set();
			}
		}

		#endregion Methods
	}
}
