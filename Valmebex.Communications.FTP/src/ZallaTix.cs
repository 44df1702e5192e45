/*
 * Collects the delegate types, the message-log session enum and the string constants shared by the
 * FTP code, along with a generic deep-copy helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valmebex.Communications.FTP.Storage;
using System.Runtime.Serialization.Formatters.Binary;
using Valmebex.Communications.FTP.Http;

namespace Valmebex.Communications.FTP {
    public class ZallaTix {
        public enum MessageLogSession { DownloadAuto, ManageAuto, Upload, DownloadManual }
        public delegate void ErrorOccurredEventHandler(object sender, FtpMessage error);
        public delegate void FileReceivedEventHandler(object sender, ZallaTixStorage detail);
        public delegate void MessageLog(MessageLogSession session, FtpClientSettings settings, FtpClient.MessageState state, DateTime dt, string message);

        public ZallaTix() { }
        public const string GlobalOutbox = "global_outbox";

        public const string Unresolved = "Unresolved";
        public const string LOGDATA = "logdata";
        public const string ALARM = "ALARM";
        public const string ALMCLR = "ALMCLR";
        public const string ALMECO = "ALMECO";
        public const string CMD = "CMD";
        public const string INBOX = "Inbox";
        public const string FileExtension = ".TXT";

        public delegate void ManualDownloadDelegate(string a_strLoggerType, List<string> a_strSerialNumbers, DateTime a_dtMin, DateTime a_dtMax);
        public delegate void ManualDownloadFileReceivedEventHandler(object sender, ZallaTixStorage file);

        /// <summary>
        /// Round-trips the object through BinaryFormatter in memory, so T and everything it
        /// references must be serializable or Serialize throws. The result shares no references
        /// with the input.
        /// </summary>
        public static T DeepCopy<T>(T item) {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, item);
            // The stream must be rewound before Deserialize, because after Serialize its position
            // sits at the end.
            stream.Seek(0, SeekOrigin.Begin);
            T result = (T)formatter.Deserialize(stream);
            stream.Close();
            return result;
        }
    }
}
