using System;
using System.Text;
using Valmebex.Communications.USB;

namespace Xap.Foundation.Communications
{
    /// <summary>
    /// The terminal of one XAP logger on a WinUSB device. A command line is written with a carriage
    /// return; the logger answers with its reply and then its prompt ("Um> ") on a new line. A reply
    /// line may also start with the prompt it was typed at ("Um> dLI=...").
    /// </summary>
    public class USBDevice
    {
        /// <summary>
        /// The logger's terminal prompt.
        /// </summary>
        private const string PROMPT = "Um>";

        /// <summary>
        /// Size of one bulk transfer.
        /// </summary>
        private const int PACKET_SIZE = 64;

        /// <summary>
        /// Reads in a row that bring nothing before a read gives up; each waits for the pipe's timeout.
        /// </summary>
        private const int MAX_SILENT_READS = 8;

        /// <summary>
        /// Times WaitForPrompt listens for a prompt, sending an empty line before each retry.
        /// </summary>
        private const int WAKE_ATTEMPTS = 3;

        public delegate void DisconnectedDelegate(USBDevice device);
        public delegate void ReconnectedDelegate(USBDevice device);
        public delegate void ForwardMessageDelegate(USBDevice sender, InputReceivedEventArgs e);

        /// <summary>
        /// Raised once the device is gone.
        /// </summary>
        public event DisconnectedDelegate Disconnected;

        /// <summary>
        /// Raised after a failed transfer when the device has been opened again on its path.
        /// </summary>
        public event ReconnectedDelegate Reconnected;

        /// <summary>
        /// Raised for everything received, and for the text the application echoes.
        /// </summary>
        public event ForwardMessageDelegate Activity;

        /// <summary>
        /// Single byte encoding of the terminal: each byte 0-255 is one character, so binary data survives.
        /// </summary>
        public static Encoding Encoding { get; } = Encoding.GetEncoding(28591);

        /// <summary>
        /// Text received and not yet taken by a read.
        /// </summary>
        private readonly StringBuilder m_Input = new StringBuilder();

        /// <summary>
        /// True when the last thing received was a prompt and nothing has been written since.
        /// </summary>
        private bool m_AtPrompt;

        private bool m_Connected = true;

        /// <summary>
        /// The WinUSB device this terminal runs on.
        /// </summary>
        public WinUSBDevice WinUSBDevice { get; private set; }

        /// <summary>
        /// False once the device has been reported disconnected.
        /// </summary>
        public bool IsConnected
        {
            get { return m_Connected; }
        }

        public USBDevice(WinUSBDevice device)
        {
            WinUSBDevice = device;
        }

        /// <summary>
        /// Writes one command line. Input not yet read is dropped.
        /// </summary>
        public bool WriteString(string command)
        {
            m_Input.Length = 0;
            SimulateEcho(command);
            long written = 0;
            return WriteToDefaultPipe(Encoding.GetBytes(command + "\r"), ref written);
        }

        /// <summary>
        /// Writes one command line once the terminal is at its prompt, and returns the whole reply up to
        /// the next prompt, without the prompt and the surrounding line breaks; null when none came.
        /// </summary>
        public string WriteStringForResponse(string command)
        {
            WaitForPrompt();
            if (!WriteString(command))
            {
                return null;
            }
            string reply = ReadUntilPrompt();
            return reply == null ? null : StripPrompt(reply.TrimStart('\r', '\n')).Trim('\r', '\n');
        }

        /// <summary>
        /// Reads the next non-empty line of the reply (the response line), without its line break; the
        /// text before the prompt when the reply ends without one; null when nothing came.
        /// </summary>
        public string ReadResponse()
        {
            int silentReads = 0;
            while (true)
            {
                string text = m_Input.ToString();
                int lineEnd = text.IndexOf('\n');
                int prompt = PromptIndex(text);
                if (lineEnd >= 0)
                {
                    m_Input.Remove(0, lineEnd + 1);
                    string line = StripPrompt(text.Substring(0, lineEnd).TrimEnd('\r'));
                    if (line.Length > 0)
                    {
                        return line;
                    }
                }
                else if (prompt >= 0)
                {
                    // The prompt stays for ReadUntilPrompt.
                    m_Input.Remove(0, prompt);
                    return StripPrompt(text.Substring(0, prompt));
                }
                else if (!ReadPacket(ref silentReads))
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads up to the next prompt and returns the text before it; null when the prompt never came.
        /// </summary>
        public string ReadUntilPrompt()
        {
            int silentReads = 0;
            do
            {
                string text = m_Input.ToString();
                int prompt = PromptIndex(text);
                if (prompt >= 0)
                {
                    m_Input.Length = 0;
                    m_AtPrompt = true;
                    return text.Substring(0, prompt);
                }
            }
            while (ReadPacket(ref silentReads));
            return null;
        }

        /// <summary>
        /// Waits until the terminal is at its prompt; a silent terminal is sent an empty line, which it
        /// answers with a prompt. False when no prompt came.
        /// </summary>
        public bool WaitForPrompt()
        {
            for (int attempt = 0; !m_AtPrompt && attempt < WAKE_ATTEMPTS; attempt++)
            {
                if (attempt > 0)
                {
                    long written = 0;
                    WriteToDefaultPipe(Encoding.GetBytes("\r"), ref written);
                }
                ReadUntilPrompt();
            }
            return m_AtPrompt;
        }

        /// <summary>
        /// Shows <paramref name="text"/> as sent on the terminal (the device's own echo cannot be told apart).
        /// </summary>
        public void SimulateEcho(string text)
        {
            if (Activity != null)
            {
                Activity(this, new InputReceivedEventArgs(text, OutputType.Echo));
            }
        }

        /// <summary>
        /// Writes raw bytes to the bulk OUT pipe. A failed transfer is tried once more on the device
        /// opened again; when that cannot be done the device is reported disconnected.
        /// </summary>
        public bool WriteToDefaultPipe(byte[] data, ref long bytesWritten)
        {
            if (!m_Connected)
            {
                return false;
            }
            m_AtPrompt = false;
            if (WinUSBDevice.WritePipe(data, ref bytesWritten))
            {
                return true;
            }
            if (Reconnect())
            {
                return WinUSBDevice.WritePipe(data, ref bytesWritten);
            }
            NotifyDisconnected();
            return false;
        }

        /// <summary>
        /// Marks the device gone and raises Disconnected.
        /// </summary>
        public void NotifyDisconnected()
        {
            m_Connected = false;
            if (Disconnected != null)
            {
                Disconnected(this);
            }
        }

        private bool Reconnect()
        {
            WinUSBDevice.Close();
            WinUSBDevice device = WinUSBDevice.InitialiseDevice(WinUSBDevice.Path);
            if (device == null)
            {
                return false;
            }
            WinUSBDevice = device;
            if (Reconnected != null)
            {
                Reconnected(this);
            }
            return true;
        }

        /// <summary>
        /// Reads one packet into the input. False once the device has been silent MAX_SILENT_READS times in a row.
        /// </summary>
        private bool ReadPacket(ref int silentReads)
        {
            byte[] buffer = new byte[PACKET_SIZE];
            long read = 0;
            if (m_Connected && WinUSBDevice.ReadPipe(buffer, ref read) && read > 0)
            {
                string text = Encoding.GetString(buffer, 0, (int)read);
                m_Input.Append(text);
                OnActivity(text);
                silentReads = 0;
                return true;
            }
            return ++silentReads < MAX_SILENT_READS;
        }

        private void OnActivity(string text)
        {
            OutputType type = OutputType.Data;
            int prompt = PromptIndex(text);
            if (prompt >= 0)
            {
                type = text.Substring(0, prompt).Trim('\r', '\n', '\0').Length == 0 ? OutputType.Prompt : OutputType.Data | OutputType.Prompt;
            }
            else if (text.StartsWith(PROMPT + " ", StringComparison.Ordinal))
            {
                type = OutputType.Response;
            }
            if (Activity != null)
            {
                Activity(this, new InputReceivedEventArgs(text, type));
            }
        }

        /// <summary>
        /// Where the prompt ending <paramref name="text"/> starts (at the start or after a line break or NUL); -1 when it does not end with one.
        /// </summary>
        private static int PromptIndex(string text)
        {
            string trimmed = text.TrimEnd(' ');
            if (!trimmed.EndsWith(PROMPT, StringComparison.Ordinal))
            {
                return -1;
            }
            int index = trimmed.Length - PROMPT.Length;
            return (index == 0 || "\r\n\0".IndexOf(text[index - 1]) >= 0) ? index : -1;
        }

        /// <summary>
        /// Drops what may come before a reply: the prompt it was typed at, or the space ending a prompt
        /// that was taken without it (the firmware sends at most 15 bytes a packet).
        /// </summary>
        private static string StripPrompt(string line)
        {
            line = line.TrimStart(' ');
            return line.StartsWith(PROMPT, StringComparison.Ordinal) ? line.Substring(PROMPT.Length).TrimStart(' ') : line;
        }
    }
}
