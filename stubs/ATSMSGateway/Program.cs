// Console start of the AT-SMS gateway stand-in (see Gateway.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Valmebex.ATSMS.Remote.SMS;

namespace ATSMSGateway
{
	public static class Program
	{
		/// <summary>
		/// ATSMSGateway.exe [port] [file of messages]; 8082 and messages.xml unless given. Each line
		/// read is received: "PHONE|LOGGER TYPE|TEXT" as one inbox message, the name of a file of
		/// messages as all of its messages at once.
		/// </summary>
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8082;
			string path = Path.GetFullPath(args.Length > 1 ? args[1] : "messages.xml");
			Gateway gateway = new Gateway(path);
			gateway.Listen(port);
			Console.WriteLine("ATSMS gateway stand-in on 127.0.0.1:{0} with {1} messages from {2}", port, gateway.Count, path);

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				try
				{
					if (File.Exists(line))
					{
						foreach (KeyValuePair<ATSMSMessage.MessageType, List<ATSMSMessage>> queue in Gateway.Read(line))
							gateway.Add(queue.Key, queue.Value);
					}
					else
					{
						string[] parts = line.Split(new[] { '|' }, 3);
						if (parts.Length < 3) { Console.Error.WriteLine("Expected PHONE|LOGGER TYPE|TEXT or a file of messages"); continue; }
						gateway.Add(ATSMSMessage.MessageType.Inbox, new[] { new ATSMSMessage(parts[0], parts[2], parts[1]) });
					}
					Console.WriteLine("{0} messages", gateway.Count);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
				}
			}
			// Without input (started in the background) it serves until it is stopped.
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
