/*
 * Wraps one USB-connected data logger and serializes command and file traffic with it. SendCommand
 * sends a command's text, hands each reply to ProcessResponse to decide whether it answers the
 * command, retries up to three times, then throws or commits the parsed values; file objects are
 * routed to the streaming file read and write instead. ListDirectory and the file transfers drive
 * the device directly with "#dir", "#frd" and "#FWR"/"#FAP" commands, waiting for the prompt
 * first. SendCommand, ListDirectory and the streaming ReadFile and WriteFile each hold the write
 * lock for their whole exchange. USB device events are re-raised as Disconnected, Reconnected and
 * MessagePosted, and devices compare equal by serial number.
 */
namespace Xap.Foundation
{
    using Valmebex.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Xap.Foundation.Commands;
    using Xap.Foundation.Communications;

    /// <summary>
    /// This object represents a Xap device (data logger).
    /// </summary>
    public class XapDevice : IMessageOutputProvider
    {
        private const string TAG = "Xap Device";

        #region MyRegion
        /// <summary>
        /// Arguments for Connection related events.
        /// </summary>
        public class ConnectionArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets the connected device.
            /// </summary>
            /// <value>Returns the affected device.</value>
            public XapDevice Device { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="ConnectionArgs"/> class.
            /// </summary>
            /// <param name="device">The device to associate these arguments with.</param>
            public ConnectionArgs(XapDevice device)
            {
                Device = device;
            }
        }

        /// <summary>
        /// Used to wrap Command and Response in one object
        /// </summary>
        private class CommandResponse : IDisposable
        {
            public ManualResetEventSlim ResetEvent { get; set; }
            public XapCommand Command { get; set; }
            public CommandFormat Format { get; set; }
            public XapCommandException Exception { get; set; }
            public bool GotMatchingResponse { get; set; }
            public CommandResponse() {
                ResetEvent = new ManualResetEventSlim(false);
            }
            public void Dispose() {
                ResetEvent.Dispose();
            }
        }


        /// <summary>
        /// Occurs when the device is disconnected.
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Occurs after a failed device has been reconnected.
        /// </summary>
        public event EventHandler Reconnected;

        #endregion

        #region Public Members

        /// <summary>
        /// Gets called when a message is posted.
        /// </summary>
        /// 
        public event EventHandler<MessageOutputEventArgs> MessagePosted;

        /// <summary>
        /// Gets or sets the logger information.
        /// </summary>
        /// <value></value>
        public LoggerInformation LoggerInformation {
            get { return m_LoggerInformation; }
            private set { m_LoggerInformation = value; }
        }

        /// <summary>
        /// Starts as a new LoggerInformation instance; the private setter means outside code cannot
        /// replace the instance.
        /// </summary>
        private LoggerInformation m_LoggerInformation = new LoggerInformation();

        /// <summary>
        /// Returns true if the device is connected.
        /// </summary>
        public bool Connected {
            // Reads the USB device's state directly; SendCommand checks it after the retries run
            // out to choose between a timeout and a disconnect exception.
            get { return m_Device.IsConnected; }
        }
        #endregion


        /// <summary>
        /// Appears in the timeout exception message in SendCommand; the waits between attempts come
        /// from the one-second sleep there.
        /// </summary>
        public static readonly TimeSpan COMMAND_TIMEOUT = new TimeSpan(0, 0, 2);
        /// <summary>
        /// Number of send attempts SendCommand makes before giving up.
        /// </summary>
        private const int MAX_RETRIES = 3;
        
        /// <summary>
        /// Recursion support lets ReadFile(FileBase), reached from SendCommand while the write lock
        /// is held, take the write lock again in ReadFile(string, out long).
        /// </summary>
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private USBDevice m_Device;
        /// <summary>
        /// Set to the current time before each send attempt in SendCommand.
        /// </summary>
        private DateTime m_LastCommsActivity = DateTime.Now;
        private static uint total = 0;
        /// <summary>
        /// Subscribes to the USB device's disconnect, reconnect and activity events.
        /// </summary>
        public XapDevice(USBDevice device)
        {
            m_Device = device;
            // Each handler re-raises the USB device's event as this object's own event, with this
            // object as sender.
            m_Device.Disconnected += new USBDevice.DisconnectedDelegate(m_Device_Disconnected);
            m_Device.Reconnected += new USBDevice.ReconnectedDelegate(m_Device_Reconnected);
            m_Device.Activity += new USBDevice.ForwardMessageDelegate(m_Device_Activity);
        }

        internal void QueryCommand(XapCommand command)
        {
            // Same path as SendCommand with the Query format: a FileBase is read from the device,
            // and any other command has its reply values parsed and committed.
            SendCommand(command, CommandFormat.Query);
        }

        internal void SendCommand(XapCommand command, CommandFormat format = CommandFormat.Normal, bool commitParsedValues = true)
        {
            // The lock covers the whole call, including retries and sleeps, so other exchanges can
            // wait through up to three attempts plus three one-second sleeps.
            locker.EnterWriteLock();
            try
            {
                if(command == null)
                {
                    throw new ArgumentNullException("command");
                }
                // File objects skip reply matching and AcceptChanges; the three write formats
                // write the file, Query reads it, and any other format returns without doing
                // anything.
                FileBase file = command as FileBase;
                if(file != null)
                {
                    switch(format)
                    {
                        case CommandFormat.ForceAll:
                        case CommandFormat.Normal:
                        case CommandFormat.ChangesOnly:
                            WriteFile(file);
                            return;
                        case CommandFormat.Query:
                            ReadFile(file);
                            return;
                    }
                }
                else
                {
                    using (CommandResponse commResponse = new CommandResponse() { Command = command })
                    {
                        int retries = 0;
                        // Built once before the loop, so every attempt resends the same text.
                        string dataToSend = command.ToString(format);
                        for (; retries < MAX_RETRIES; retries++)
                        {
                            // Create a cancelation token. 
                            CancellationTokenSource ctSource = new CancellationTokenSource();
                            CancellationToken ct = ctSource.Token;

                            m_LastCommsActivity = DateTime.Now;

                            string response = m_Device.WriteStringForResponse(dataToSend);

                            // An error reply from the device, or a matching reply that fails to
                            // parse, also counts as a matching response, so the loop stops retrying.
                            // In that case the exception is stored on commResponse and thrown after
                            // the loop.
                            ProcessResponse(response, commResponse);
                            // A reply counts as matching when it is a device error, or when
                            // VerifyResponse accepts it, whether or not it then parses; null or
                            // unverified replies leave the flag false and cause another attempt.
                            if (commResponse.GotMatchingResponse)
                            {
                                break;
                            }
                            // The sleep also follows the last failed attempt, so retries equals 3
                            // when the loop ends without a match, and that count appears in the
                            // timeout message.
                            Thread.Sleep(1000);
                        }
                        // After all attempts fail, a device that is still connected gives a
                        // timeout wrapped in XapCommandException; otherwise DisconnectedException
                        // is thrown.
                        if (!commResponse.GotMatchingResponse)
                        {
                            // Timed out.
                            if (Connected)
                            {
                                throw new XapCommandException("Timed out.", new TimeoutException(String.Format("Command send timed out ({0}) with {1} retries.", COMMAND_TIMEOUT.TotalMilliseconds, retries)));
                            }
                            throw new DisconnectedException(this);
                        }
                        // A stored device error or parse failure is thrown here, before
                        // AcceptChanges, so the command's values are not committed.
                        if (commResponse.Exception != null)
                        {
                            throw commResponse.Exception;
                        }

                        // Reached only after a matched reply that parsed without error; callers
                        // pass false to keep the parsed values uncommitted.
                        if(commitParsedValues)
                        {
                            commResponse.Command.AcceptChanges();
                        }
                    }
                }
            }
            finally
            {

                locker.ExitWriteLock();
            }
        }


        internal List<DeviceContent> ListDirectory(string directory)
        {
            locker.EnterWriteLock();
            try
            {
                // Order matters: wait for the prompt, send "#dir", consume the first reply, then
                // read the listing text up to the next prompt.
                m_Device.WaitForPrompt();
                m_Device.WriteString(String.Format("#dir={0}", directory));
                m_Device.ReadResponse();
                List<DeviceContent> contents = new List<DeviceContent>();
                string response = m_Device.ReadUntilPrompt();
                // Only the text before the first NUL character is parsed.
                using (System.IO.StringReader reader = new System.IO.StringReader(response.Split(new char[] { '\0' })[0]))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Any line beginning with a dot is skipped; a line starting with ".." also
                        // starts with ".".
                        if ((!line.StartsWith(".")) && (!line.StartsWith("..")))
                        {
                            DeviceContent invalidLine = new DeviceContent();
                            if (invalidLine.Parse(line))
                            {
                                invalidLine.Path = directory;
                                contents.Add(invalidLine);
                            }
                            else
                            {
                                // One unparsable line makes the whole result null rather than a
                                // partial list.
                                return null;
                            }
                        }
                    }
                }
                return contents;
            }

            finally
            {
                locker.ExitWriteLock();
            }
        }

        internal string ReadFile(string filepath, out long fileSize) {
            locker.EnterWriteLock();
            try
            {
                m_Device.WaitForPrompt();
                // Marker lines are added to the device's echoed output around the transfer.
                m_Device.SimulateEcho(String.Format("+++ Streaming file read {0} +++", filepath));
                m_Device.WriteString(String.Format("#frd={0}", filepath));
                FileRead fileReadResponse = new FileRead(filepath);
                // The first reply is parsed into FileRead to get the file size; the file content
                // follows and is read up to the prompt.
                fileReadResponse.Parse(m_Device.ReadResponse(), true);
                fileSize = fileReadResponse.FileSize.Value;
                string response = m_Device.ReadUntilPrompt();
                if(response != null)
                {
                    // The content is cut at the first NUL character.
                    response = response.Split(new char[] { '\0' })[0];
                    m_Device.SimulateEcho(String.Format("+++ Successfully read {0} +++", filepath));
                    return response;

                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
            // Reached when ReadUntilPrompt returns null; fileSize has already been set from the
            // header.
            return null;
        }

        internal string ReadFile(string filepath)
        {
            long fileSize = 0;
            return ReadFile(filepath, out fileSize);
        }

        internal void ReadFile(FileBase file)
        {
            long fileSize = 0;
            // The text read from the device is handed to the file object to parse.
            file.ParseContent(ReadFile(file.FilePath.Value, out fileSize));
        }

        internal void WriteFile(FileBase file)
        {
            // Sends the file's Normal text with a NUL terminator in one write. This overload takes
            // no lock itself and relies on SendCommand holding it, and the reply string is
            // discarded.
            string fileContent = String.Concat(file.ToString(CommandFormat.Normal), "\0");
            m_Device.WriteStringForResponse(fileContent);
        }

        internal void WriteFile(string filepath, System.IO.Stream content, bool append = false)
        {
                locker.EnterWriteLock();
                try
                {m_Device.WaitForPrompt();
                m_Device.SimulateEcho(String.Format("+++ Streaming file write {0} +++", filepath));
                // send write command
                string writeCommand = String.Format("#{0}={1}\r", append ? "FAP" : "FWR", filepath);
                long placeHolder = 0;
                bool success = m_Device.WriteToDefaultPipe(USBDevice.Encoding.GetBytes(writeCommand), ref placeHolder);
                // Content goes out in 64-byte packets, and the whole buffer is sent each time,
                // however many bytes were read into it.
                byte[] buffer = new byte[64];
                if (success)
                {
                    byte lastByte = (byte)0;
                    while (content.Position < content.Length)
                    {
                        // Takes the smaller of the remaining length and 64; for a 150-byte stream
                        // this gives 64, 64, then 22.
                        int readBytes = Convert.ToInt32(Math.Min(content.Length - content.Position, Int32.MaxValue));
                        readBytes = Math.Min(buffer.Length, readBytes);
                        content.Read(buffer, 0, readBytes);
                        // zero out non-filled bytes
                        if (readBytes < buffer.Length)
                        {
                            // Only the byte right after the data is zeroed, which is where the
                            // echo text below stops via IndexOf.
                            buffer[readBytes] = (byte)0;
                        }
                        success = m_Device.WriteToDefaultPipe(buffer, ref placeHolder);
                        string temp = USBDevice.Encoding.GetString(buffer);
                        m_Device.SimulateEcho(temp.IndexOf('\0') == -1 ? temp : temp.Substring(0, temp.IndexOf('\0')));
                        // For a partial packet lastByte reads the NUL just written; for a full
                        // packet it reads the final data byte.
                        if (readBytes < buffer.Length)
                        {
                            // we read the last bytes
                            lastByte = buffer[readBytes];
                        }
                        else
                        {
                            //Buffer was full this time. Maybe that was the end. Store null bytes just in case.
                            lastByte = buffer[buffer.Length - 1];
                        }
                        // A failed packet is logged with the device serial number and ends the
                        // loop early.
                        if (!success)
                        {
                            m_Device.SimulateEcho(String.Format("+++ Failed to stream write file {0} +++", filepath));
                            Log.Error(TAG, String.Format("Device {0}: Failed to write file {1}", LoggerInformation.SerialNumber.Value, filepath));
                            break;
                        }
                    }
                    // A stream that ends exactly on a packet boundary gets an extra all-zero
                    // packet: 128 bytes gives two full packets and then the zero packet, while 150
                    // bytes ends on a 22-byte packet whose NUL makes it unnecessary. An empty
                    // stream never enters the loop, leaves lastByte zero and sends no extra
                    // packet.
                    if (success && lastByte != (byte)0)
                    {
                        //write bonus buffer just to be sure
                        success = m_Device.WriteToDefaultPipe(new byte[64], ref placeHolder);
                    }
                    // A failed packet stops the write and is thrown, so the caller knows the file is
                    // incomplete.
                    if (!success)
                        throw new XapCommandException(String.Format("Failed to write file {0}", filepath));
                    m_Device.SimulateEcho(String.Format("+++ Successfully wrote {0} +++", filepath));

                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        internal void WriteFile(string filepath, byte[] content, bool append = false)
        {
            // The byte array is wrapped in a MemoryStream and streamed like any other content.
            WriteFile(filepath, new System.IO.MemoryStream(content), append);
        }

        internal void WriteFile(string filepath, string content, bool append = false)
        {
            // The string is encoded with USBDevice.Encoding, the same encoding used for the
            // command text.
            WriteFile(filepath, new System.IO.MemoryStream(USBDevice.Encoding.GetBytes(content)), append);
        }

        private void m_Device_Reconnected(USBDevice reconnectedDevice)
        {
            // Logs the event, then re-raises it as Reconnected when there are subscribers.
            Log.Message(TAG, String.Format("Device {0} reconnected.", this));
            if (Reconnected != null)
            {
                Reconnected(this, EventArgs.Empty);
            }
        }

        private void m_Device_Disconnected(USBDevice disconnectedDevice)
        {
            // Logs the event, then re-raises it as Disconnected when there are subscribers.
            Log.Message(TAG, String.Format("Device {0} disconnected.", this));
            if (Disconnected != null)
            {
                Disconnected(this, EventArgs.Empty);
            }
        }

        private void ProcessResponse(string data, CommandResponse commResponse)
        {
            // Null data leaves GotMatchingResponse false, which makes SendCommand try again.
            if (data != null && commResponse != null)
            {
                Error error = null;
                // Error replies are checked first, so any device error ends the retries, and the
                // error records the command text it is associated with.
                bool responseIsError = Error.IsError(data, out error);
                if (responseIsError)
                {
                    lock (commResponse)
                    {
                        if (commResponse != null)
                        {
                            commResponse.GotMatchingResponse = true;
                            error.AssociatedCommand = commResponse.Command.ToString(commResponse.Format);
                            commResponse.Exception = new DeviceErrorException(this, error);
                        }
                    }
                }
                else
                {
                    lock (commResponse)
                    {
                        // Replies that VerifyResponse rejects are ignored, and the command is sent
                        // again.
                        if (commResponse != null && commResponse.Command.VerifyResponse(data))
                        {
                            try
                            {
                                // A successful parse fills the command's values, which SendCommand
                                // later commits with AcceptChanges.
                                commResponse.Command.Parse(data, true);
                                commResponse.GotMatchingResponse = true;
                            }
                            catch (CommandParseException parseEx)
                            {
                                commResponse.GotMatchingResponse = true;
                                commResponse.Exception = parseEx;
                            }
                        }
                    }
                }
            }
        }


        private void m_Device_Activity(USBDevice sender, InputReceivedEventArgs e)
        {
            switch (e.OutputType)
            {
                case OutputType.Data:
                case OutputType.Prompt:
                case OutputType.Echo:
                    if(MessagePosted != null)
                    {
                        // Carriage returns, line feeds and NULs become visible backslash
                        // sequences, so each message stays on one line.
                        string data = e.Data.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\0", "\\0");
                        MessageOutputEventArgs messageArgs = new MessageOutputEventArgs() { Message = data, PreferredDateFormat = "HH:mm:ss.ffff" };
                        MessagePosted(this, messageArgs);
                    }
                    break;
                // The combined Data and Prompt value and Response output are not forwarded.
                case OutputType.Data | OutputType.Prompt:
                    break;
                case OutputType.Response:
                    break;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is XapDevice)
            {
                // Two devices are equal when their serial number values are equal; null or any
                // other type gives false.
                return LoggerInformation.SerialNumber.Value == ((XapDevice)obj).LoggerInformation.SerialNumber.Value;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same serial number value that Equals compares, so equal devices share a
            // hash code in hashed collections.
            return LoggerInformation.SerialNumber.Value.GetHashCode();
        }
    }
}
