/*
 * Sends text messages to a server synchronously. SendMessages opens a new client for the chosen
 * settings and stores each message as a uniquely named file in its logger's Inbox folder. It
 * reports each outcome through ErrorOccurred and forwards the client's log lines as Upload
 * entries. Setting Stop from another thread ends the batch between steps.
 */
using Valmebex.Communications.FTP.Http;
using DalleRex.CommonData;
using System;
using System.Collections.Generic;
using static Valmebex.Communications.FTP.ZallaTix;

namespace Valmebex.Communications.FTP
{
	internal class FtpUpload
	{
		#region Events (2)

		public event ErrorOccurredEventHandler ErrorOccurred;

		public event MessageLog MessageLog;

		#endregion Events

		#region Properties (1)

		public bool Stop { get; set; }

		#endregion Properties

		#region Constructors (1)

		internal FtpUpload()
		{
		}

		#endregion Constructors

		#region Methods (6)

		// Private Methods (5) 

		private void FireMessage(string message, FtpClientSettings selectedSettings)
		{
			// BeginInvoke raises the event asynchronously, so the upload loop does not wait on
			// listeners.
			if (ErrorOccurred != null)
				ErrorOccurred.BeginInvoke(this, FtpMessage.CreateMessage(message, selectedSettings), null, null);
		}

		private void FireError(string message, FtpClientSettings selectedSettings, Exception ex)
		{
			if (ErrorOccurred != null)
				ErrorOccurred.BeginInvoke(this, FtpMessage.CreateError(message, ex, selectedSettings), null, null);
		}

		private void FireMessageLog(MessageLogSession session, FtpClientSettings settings, FtpClient.MessageState state, DateTime dt, string message)
		{
			if (MessageLog != null)
				MessageLog(session, settings, state, dt, message);
		}

		private string GenerateUniqueFileName()
		{
			// The name holds day, month, two-digit year, hours, minutes, seconds and hundredths,
			// so it is unique only to a hundredth of a second.
			string timeStamp = DateTime.Now.ToString("ddMMyyHHmmssff");
			return "CMD" + timeStamp + ".TXT";
		}

		private void client_MessageLog(FtpClientSettings settings, FtpClient.MessageState state, DateTime dt, string message)
		{
			FireMessageLog(MessageLogSession.Upload, settings, state, dt, message);
		}

		// Public Methods (1) 

		public bool SendMessages(FtpClientSettings selectedSettings, List<FTPMessage> messages, string loggerDirectory)
		{
			bool success = true;
			// Cleared at the start so that a stop requested during an earlier batch does not
			// cancel this one.
			Stop = false;
			// The cast and constructor run outside the try, so a settings object of another type
			// throws to the caller instead of going through FireError.
			FtpOverHttpClient client = new FtpOverHttpClient((HttpFtpClientSettings)selectedSettings);
			client.MessageLog += new FtpClient.MessageLogHandler(client_MessageLog);
			try
			{
				if (client.Connect(0))
				{
					string path;
					foreach (FTPMessage message in messages)
					{
						path = FtpClient.FormatPath(new string[] { loggerDirectory, message.SerialNumber, "Inbox" });
						// A missing directory that cannot be created fails the whole batch, not
						// just this message.
						if (!client.CheckDirectoryExists(path) && !client.MakeDirectories(path))
						{
							success = false;
							break;
						}
						// Stopping here returns true, since no step has failed by this point.
						if (Stop)
							break;

						path = FtpClient.FormatFilePath(GenerateUniqueFileName(), new string[] { loggerDirectory, message.SerialNumber, "Inbox" });
						if (client.Store(path, message.Content))
						{
							FireMessage(string.Format("{0}({1}:{2})", Language.srUploadSuccessful, selectedSettings.ServerName, path), selectedSettings);
						}
						else
						{
							FireError(Language.srUploadFailed, selectedSettings, client.GetLastException());
							success = false;
							break;
						}
						if (Stop)
							break;
					}
				}
				else
				{
					FireError(Language.srFailedToConnect, selectedSettings, client.GetLastException());
					success = false;
				}
			}
			catch (Exception ex)
			{
				FireError(Language.srUploadFailed, selectedSettings, ex);
				success = false;
			}
			finally
			{
				client.Close();
				client.MessageLog -= new FtpClient.MessageLogHandler(client_MessageLog);
			}
			return success;
		}

		#endregion Methods
	}
}
