// Example: the SMS queue control filled by SMSClient from an AT-SMS gateway (or its stand-in).
// SmsQueueExample.exe [host] [port]; localhost 8082 unless given.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Valmebex.ATSMS.Remote.Client;
using Valmebex.ATSMS.Remote.Common;
using Valmebex.ATSMS.Remote.SMS;

namespace SmsQueueExample
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string host = args.Length > 0 ? args[0] : "localhost";
			// A port that is not a number makes int.Parse throw before the window opens.
			int port = args.Length > 1 ? int.Parse(args[1]) : 8082;
			Application.EnableVisualStyles();

			var form = new Form { Text = string.Format("SMS queue - {0}:{1}", host, port), Width = 760, Height = 360 };
			var queue = new SMSMessagesQueCtrl { Dock = DockStyle.Fill, IncludeLoggerType = true };
			form.Controls.Add(queue);
			queue.CountChanged += count => Console.WriteLine("{0} messages shown", count);

			var client = new SMSClient(host, port, "SmsQueueExample " + Guid.NewGuid());
			// The request is for page 1 of the inbox, 100 messages per page, sorted by date with
			// the newest first.
			var page = new PageInfo(ATSMSMessage.MessageType.Inbox, 1, 100, PageInfo.SortBy.DateTimeDescending, true);
			// A message pushed by the gateway updates the queue; one the queue lacks asks for the page again.
			client.SMSMessage += (type, msg) => queue.ProcessIndividual(msg, page, 1);
			// The page is fetched again on a pool thread rather than on the thread that raised
			// ReRequestPage.
			queue.ReRequestPage += () => ThreadPool.QueueUserWorkItem(_ => Fill(client, queue, page));
			// Statuses changed in the control are sent back to the gateway, which sets them on its
			// copies and writes its file.
			queue.StatusChanged += (msgs, type, newStatus) => client.SMSStatusChanged(type, msgs, newStatus);

			form.Shown += (s, e) =>
			{
				queue.Init(ATSMSMessage.MessageType.Received);
				queue.ShowProgress();
				// The connection and the first fill run on a pool thread after the form appears; a
				// failed connection is only reported, and Fill is still tried.
				ThreadPool.QueueUserWorkItem(_ =>
				{
					try
					{
						client.CreateRemoteObjects();
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine("No gateway at {0}:{1}: {2}", host, port, ex.Message);
					}
					Fill(client, queue, page);
				});
			};
			// The remote objects are released once the window has closed.
			form.FormClosed += (s, e) => client.ReleaseRemoteObjects();
			Application.Run(form);
		}

		static void Fill(SMSClient client, SMSMessagesQueCtrl queue, PageInfo page)
		{
			// The empty filter string asks the gateway for the page with no XPath filter; a null
			// result leaves the queue as it is.
			List<ATSMSMessage> messages = client.GetMessagesSync(page, "");
			if (messages != null) queue.ProcessAll(messages);
		}
	}
}
