/*
 * Drives SMSClient against a Gateway object hosted in this process on a loopback port, with its
 * store in a temporary file. xUnit makes a new instance for each test, so the constructor and
 * Dispose set up and tear down a fresh gateway and client every time. The tests cover XPath
 * filtering and paging, a null result when nothing listens, pushed message events until release,
 * and hex-to-byte decoding. They also cover SMSMessagesQueCtrl, including changes made from a
 * worker thread while the control lives on its own STA thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using ATSMSGateway;
using Valmebex.ATSMS.Remote.Client;
using Valmebex.ATSMS.Remote.Common;
using Valmebex.ATSMS.Remote.SMS;
using Xunit;

namespace Xap.Tests.Atsms
{
	/// <summary>
	/// SMSClient against the gateway stand-in hosted in this process on a free loopback port.
	/// </summary>
	public class SMSClientTests : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates the file; the constructor deletes it, so only the path is used.
		/// </summary>
		readonly string file = Path.GetTempFileName();
		readonly int port = FreePort();
		readonly Gateway gateway;
		readonly SMSClient client;

		public SMSClientTests()
		{
			File.Delete(file);
			gateway = new Gateway(file);
			gateway.Listen(port);
			// A Guid keeps each client's name distinct between tests.
			client = new SMSClient("localhost", port, "test " + Guid.NewGuid());
		}

		public void Dispose()
		{
			// The client's remote objects are released before the gateway is disconnected from
			// remoting.
			client.ReleaseRemoteObjects();
			RemotingServices.Disconnect(gateway);
			File.Delete(file);
		}

		/// <summary>
		/// Port 0 lets the system pick a free port, which is returned after the listener is
		/// stopped.
		/// </summary>
		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Every message falls on the same hour of the same day, so the minute alone orders them by
		/// DateTime.
		/// </summary>
		static ATSMSMessage Msg(string phone, string loggerType, int minute, ATSMSMessage.MessageStatus status = ATSMSMessage.MessageStatus.Received)
		{
			return new ATSMSMessage(phone, "text " + phone, loggerType)
			{
				DateTime = new DateTime(2020, 1, 1, 10, minute, 0),
				Status = status
			};
		}

		[Fact]
		public void GetMessagesSync_FiltersByXPathOnTheMessageXml_AndPages()
		{
			// Five inbox messages that differ in logger type and status.
			gateway.Add(ATSMSMessage.MessageType.Inbox, new[]
			{
				Msg("01", "Delta Series", 1),
				Msg("02", "XiLog", 5),
				Msg("03", "XiLog.WMR", 3),
				Msg("04", "XiLog", 4, ATSMSMessage.MessageStatus.Processed),
				Msg("05", "Other", 2),
			});
			// A Send-box message that must never show up in the Inbox pages below.
			gateway.Add(ATSMSMessage.MessageType.Send, new[] { Msg("06", "XiLog", 6) });

			// The filter as Xap's SMS import builds it.
			var xPath = "(LoggerType = \"Delta Series\"or LoggerType = \"XiLog.WMR\"or LoggerType = \"XiLog\""
				+ " or LoggerType =\"\r\n    \" or LoggerType =\"\") and Status = \"" + ATSMSMessage.MessageStatus.Received + "\"";
			var all = new PageInfo(ATSMSMessage.MessageType.Inbox, 1, int.MaxValue, PageInfo.SortBy.DateTimeDescending, true);
			// Newest first: 02 at minute 5, 03 at minute 3, 01 at minute 1.
			Assert.Equal(new[] { "02", "03", "01" }, client.GetMessagesSync(all, xPath).Select(m => m.PhoneNumber));

			// Pages count from 1; ascending by phone number the second page of two is 03, 04.
			var page2 = new PageInfo(ATSMSMessage.MessageType.Inbox, 2, 2, PageInfo.SortBy.PhoneNumber, false);
			// With an empty filter all five inbox messages count, so page 2 of size 2 over 01 to
			// 05 is 03, 04.
			Assert.Equal(new[] { "03", "04" }, client.GetMessagesSync(page2, "").Select(m => m.PhoneNumber));
			var lastPage = new PageInfo(ATSMSMessage.MessageType.Inbox, 3, 2, PageInfo.SortBy.PhoneNumber, true);
			// With the last flag true, numbers run 05 down to 01, so page 3 of size 2 holds only
			// 01; a null filter acts like an empty one.
			Assert.Equal(new[] { "01" }, client.GetMessagesSync(lastPage, null).Select(m => m.PhoneNumber));
		}

		[Fact]
		public void GetMessagesSync_ReturnsNullWhenNoServerAnswers()
		{
			// No listener is on this port, so the call gets no answer and returns null rather than
			// throwing.
			var nobody = new SMSClient("127.0.0.1", FreePort(), "nobody " + Guid.NewGuid());
			try
			{
				var page = new PageInfo(ATSMSMessage.MessageType.Inbox, 1, 10, PageInfo.SortBy.DateTime, false);
				Assert.Null(nobody.GetMessagesSync(page, ""));
			}
			finally
			{
				nobody.ReleaseRemoteObjects();
			}
		}

		[Fact]
		public void PushedMessages_ReachSMSMessageAndSMSMessages_UntilReleased()
		{
			var single = new List<ATSMSMessage>();
			int total = 0;
			// Handlers may run on remoting threads, so the list is locked when added to.
			client.SMSMessage += (type, msg) => { lock (single) single.Add(msg); };
			client.SMSMessages += (type, msgs, count) => total = count;
			// Remote objects must exist before pushes from the gateway reach the events.
			client.CreateRemoteObjects();

			var pushed = Msg("07", "XiLog", 7);
			gateway.Add(ATSMSMessage.MessageType.Inbox, new[] { pushed });
			gateway.Add(ATSMSMessage.MessageType.Inbox, new[] { Msg("08", "XiLog", 8), Msg("09", "XiLog", 9) });
			// Two Adds carry three messages, and the SMSMessages count reaches 3. Only the
			// one-message Add raises SMSMessage, as the next checks show.
			Assert.True(SpinWait.SpinUntil(() => total == 3, 5000));
			Assert.Equal(pushed, single.Single());
			Assert.Equal("07", single[0].PhoneNumber);

			client.ReleaseRemoteObjects();
			gateway.Add(ATSMSMessage.MessageType.Inbox, new[] { Msg("10", "XiLog", 10) });
			// Gives a push time to arrive; after release none must.
			Thread.Sleep(200);
			Assert.Single(single);
		}

		[Fact]
		public void GetBinaryMessage_TurnsTheHexTextInto140Bytes()
		{
			// "F2" followed by the bytes 1 to 139 in lower-case hex, 280 characters in all; the
			// last byte is 139, which is 0x8b.
			var hex = "F2" + string.Concat(Enumerable.Range(1, 139).Select(i => i.ToString("x2")));
			var bytes = new ATSMSMessage("01", hex, "XiLog").GetBinaryMessage();
			Assert.Equal(140, bytes.Length);
			Assert.Equal(0xF2, bytes[0]);
			Assert.Equal(0x8b, bytes[139]);
		}

		[Fact]
		public void QueueControl_IncludeLoggerType_ShowsTheLoggerColumn()
		{
			using (var control = new SMSMessagesQueCtrl())
			{
				// The logger column starts hidden.
				Assert.False(control.IncludeLoggerType);
				control.IncludeLoggerType = true;
				Assert.True(control.IncludeLoggerType);
			}
		}

		[Fact]
		public void QueueControl_KeepsItsRowsWhenAnUpdateBringsANewMessage()
		{
			using (var control = new SMSMessagesQueCtrl())
			{
				var earlier = new List<ATSMSMessage> { Msg("01", "XiLog", 1), Msg("02", "XiLog", 2) };
				control.ProcessAll(earlier);
				// DoEvents runs the UI work the control queued, so the grid is up to date before
				// the second update.
				System.Windows.Forms.Application.DoEvents();
				control.ProcessAll(earlier.Concat(new[] { Msg("03", "XiLog", 3) }).ToList());
				System.Windows.Forms.Application.DoEvents();
				var grid = control.Controls.OfType<System.Windows.Forms.DataGridView>().Single();
				// The rows already shown stay in order, and 03 is appended after them.
				Assert.Equal(new[] { "01", "02", "03" }, grid.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Select(r => ((ATSMSMessage)r.DataBoundItem).PhoneNumber));
			}
		}

		[Fact]
		public void QueueControl_TakesAWorkersChangesWhileItsUIThreadReadsTheCount()
		{
			var msg = Msg("01", "XiLog", 1);
			int reRequests = 0;
			// A status change to Processed through ProcessIndividual keeps the row, so the count
			// stays 1 and no page is re-requested.
			Assert.Equal(1, CountWhileAWorkerChangesTheQueue(msg, control =>
			{
				control.ReRequestPage += () => reRequests++;
				msg.Status = ATSMSMessage.MessageStatus.Processed;
				control.ProcessIndividual(msg, null, 1);
			}));
			Assert.Equal(0, reRequests);
			// A new message from ProcessAll adds a row, so the count goes from 1 to 2.
			Assert.Equal(2, CountWhileAWorkerChangesTheQueue(Msg("01", "XiLog", 1), control => control.ProcessAll(new List<ATSMSMessage> { Msg("02", "XiLog", 2) })));
			var gone = Msg("01", "XiLog", 1);
			bool? removedOnTheUIThread = null;
			// A Delete status removes the row, and CountChanged is raised on the UI thread, where
			// InvokeRequired is false.
			Assert.Equal(0, CountWhileAWorkerChangesTheQueue(gone, control =>
			{
				control.CountChanged += count => removedOnTheUIThread = !control.InvokeRequired;
				gone.Status = ATSMSMessage.MessageStatus.Delete;
				control.ProcessAll(new List<ATSMSMessage> { gone });
			}));
			Assert.True(removedOnTheUIThread);
		}

		/// <summary>
		/// The control lives on its own UI thread, which reads Count while a worker changes the
		/// queue; the count once the UI thread has caught up, or null when it has not come back.
		/// </summary>
		static int? CountWhileAWorkerChangesTheQueue(ATSMSMessage shown, Action<SMSMessagesQueCtrl> change)
		{
			int? count = null;
			var ui = new Thread(() =>
			{
				using (var control = new SMSMessagesQueCtrl())
				{
					control.ProcessAll(new List<ATSMSMessage> { shown });
					System.Windows.Forms.Application.DoEvents();
					// The change runs on a background worker; the sleep gives it time to post its
					// work to the control.
					new Thread(() => change(control)) { IsBackground = true }.Start();
					Thread.Sleep(300);
					count = control.Count;
					System.Windows.Forms.Application.DoEvents();
					// Count is read again after DoEvents, so the returned value includes work the
					// worker passed to the UI thread.
					count = control.Count;
				}
			}) { IsBackground = true };
			// WinForms controls need a single-threaded apartment.
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			// After ten seconds the result is returned as it stands, null if the count was never
			// read.
			ui.Join(10000);
			return count;
		}
	}
}
