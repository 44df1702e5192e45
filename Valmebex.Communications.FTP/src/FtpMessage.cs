/*
 * Read-only record of one event for the error queue: a text, an optional exception, optional
 * client settings, a kind and the local time it was made. The private constructor means instances
 * come only from the three factories, and each one fixes the kind. CreateError keeps an exception,
 * CreateMessage carries client settings without one, and CreateReport has neither.
 */
using System;

namespace Valmebex.Communications.FTP
{
	public class FtpMessage
	{
		#region Enums (1)

		public enum FtpErrorType
		{
			Error,
			Message,
			Report
		}

		#endregion Enums

		#region Members (5)

		// Private Members (5) 

		private FtpErrorType m_ErrorType;
		private DateTime m_dt;
		private FtpClientSettings m_FtpClientInfo;
		private string m_strMessage = string.Empty;
		private Exception m_Exception = null;

		#endregion Members

		#region Properties (5)

		public FtpErrorType ErrorType
		{	
			get {
				return m_ErrorType; 
			}
		}

		public DateTime DateTime
		{	
			get {
				return m_dt; 
			}
		}

		public FtpClientSettings FtpClientInfo
		{
			get { return m_FtpClientInfo; }
		}


		public string Message
		{
			get { return m_strMessage; }
		}

		public Exception Exception
		{
			get { return m_Exception; }
		}

		#endregion Properties

		#region Constructors (1)

		private FtpMessage(string a_strMessage, Exception a_ex, FtpClientSettings a_FtpClient, FtpErrorType a_errorType)
		{
			// Stamped with DateTime.Now at creation, so the time is local and marks when the
			// message was built, not when a listener handles it.
			m_dt = DateTime.Now;
			m_strMessage = a_strMessage;
			m_FtpClientInfo = a_FtpClient;
			m_Exception = a_ex;
			m_ErrorType = a_errorType;
		}

		#endregion Constructors

		#region Methods (3)

		// Public Static Methods (3) 

		public static FtpMessage CreateError(string a_strMessage, Exception a_ex, FtpClientSettings a_FtpClient)
		{
			return new FtpMessage(a_strMessage, a_ex, a_FtpClient, FtpErrorType.Error);
		}

		public static FtpMessage CreateMessage(string a_strMessage, FtpClientSettings a_FtpClient)
		{
			return new FtpMessage(a_strMessage, null, a_FtpClient, FtpErrorType.Message);
		}

		public static FtpMessage CreateReport(string a_strMessage)
		{
			return new FtpMessage(a_strMessage, null, null, FtpErrorType.Report);
		}

		#endregion Methods
	}
}
