/*
 * Keeps an in-memory log of FTP messages, grouped per server settings and session. Add runs under
 * a lock. It creates the list for a new key or appends to an existing one, then raises
 * NewLogCreated or NewLogItemAdded by invoking each subscriber asynchronously. Each key keeps at
 * most 500 items, and older ones drop off the front. GetItems and GetKeys return snapshots copied
 * under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using Valmebex.Communications.FTP;

namespace Valmebex.Communications.FTP {
    public class FtpLogItem {
        public FtpClient.MessageState State { get; set; }
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
        public FtpLogItem(FtpClient.MessageState state, DateTime dt, string message) {
            State = state;
            DateTime = dt;
            Message = message;
        }
        public override string ToString() {
            string strState = State.ToString();
            // Pads short state names so the tab-separated columns stay aligned; for example, a
            // five-character name becomes seven characters.
            if (strState.Length < 7) strState += "  ";
            // The time shows hundredths of a second, and continuation lines of a multi-line
            // message are indented four tabs to sit under the message column.
            return string.Format("{0}\t{1}:\t{2}\r\n", DateTime.ToString("HH:mm:ss:ff"), strState, Message.Replace("\r\n", "\r\n\t\t\t\t"));
        }
    }
    public class LogKey {
        public FtpClientSettings Settings { get; set; }
        public ZallaTix.MessageLogSession Session { get; set; }
        public LogKey(FtpClientSettings settings, ZallaTix.MessageLogSession session) {
            Settings = settings;
            Session = session;
        }
        public override bool Equals(object obj) {
            // Settings use their Equals override, which for ConnectionSettings includes the parent
            // and child fields, while sessions compare by enum value.
            return Settings.Equals(((LogKey)obj).Settings) && ((LogKey)obj).Session == Session;
        }
        public override int GetHashCode() {
            // The hash comes from the server name, user name and session text built in ToString.
            return ToString().GetHashCode();
        }
        public override string ToString() {
            return string.Format("{0}:{1} ({2})", Settings.ServerName, Settings.Credentials.UserName, Session);
        }
    }
    public class FtpLog {
        private Dictionary<LogKey, List<FtpLogItem>> logs = new Dictionary<LogKey, List<FtpLogItem>>();
        private object lockObject = new object();
        /// <summary>
        /// Returns the same dictionary that Add writes to, not a copy.
        /// </summary>
        public Dictionary<LogKey, List<FtpLogItem>> Logs {
            get { return logs; }
        }

        public delegate void LogItemEventHandler(object sender, LogKey key, FtpLogItem item);

        public event LogItemEventHandler NewLogCreated;
        public event LogItemEventHandler NewLogItemAdded;
        public event LogItemEventHandler LogItemRemoved;
        /// <summary>
        /// Completes each asynchronous handler call started in Add, and EndInvoke surfaces any
        /// exception the handler threw.
        /// </summary>
        private void CallBackMethodForDelegate(IAsyncResult result) {
            LogItemEventHandler del = (LogItemEventHandler)((AsyncResult)result).AsyncDelegate;
            del.EndInvoke(result);
        }

        public void Add(FtpClientSettings settings, ZallaTix.MessageLogSession session, FtpClient.MessageState state, DateTime dt, string message) {
            lock (lockObject) {
                LogKey key = new LogKey(settings, session);
                FtpLogItem item = new FtpLogItem(state, dt, message);


                if (logs.ContainsKey(key)) {
                    logs[key].Add(item);
                    // Each subscriber is started separately with BeginInvoke, so Add does not wait
                    // for handlers while it holds the lock.
                    if (NewLogItemAdded != null)
                        foreach (LogItemEventHandler handler in NewLogItemAdded.GetInvocationList())
                            handler.BeginInvoke(this, key, item, this.CallBackMethodForDelegate, null);
                    // The trim runs after the add, so the 501st item pushes out item 0 and the
                    // count returns to 500.
                    if (logs[key].Count > 500)
                        logs[key].RemoveAt(0);
                }
                else {
                    // A new key starts its list with the first item, and only the created event
                    // fires for it.
                    logs.Add(key, new List<FtpLogItem>() { item });
                    if (NewLogCreated != null)
                        foreach (LogItemEventHandler handler in NewLogCreated.GetInvocationList())
                            handler.BeginInvoke(this, key, item, this.CallBackMethodForDelegate, null);
                }
            }
        }

        public List<FtpLogItem> GetItems(LogKey key) {
            List<FtpLogItem> items = new List<FtpLogItem>();
            lock (lockObject) {
                // Copies under the lock so callers can enumerate while Add continues; an unknown
                // key throws KeyNotFoundException from the dictionary indexer.
                items.AddRange(logs[key]);
            }
            return items;
        }
        public List<LogKey> GetKeys() {
            List<LogKey> keys = new List<LogKey>();
            lock (lockObject) {
                keys.AddRange(logs.Keys);
            }
            return keys;
        }
    }
}
