using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Communications.USB;
using Xap.Foundation.Communications;

namespace Xap.Tests.Device
{
    /// <summary>
    /// A WinUSB device whose bulk pipes are a scripted byte stream: each write is answered with the
    /// reply the script gives for it, delivered in 15-byte packets (the firmware's limit).
    /// </summary>
    class ScriptedUSB : WinUSBDevice
    {
        private readonly Func<string, string> m_Script;
        private readonly Queue<byte[]> m_Packets = new Queue<byte[]>();

        public List<string> Written { get; } = new List<string>();
        public bool FailWrites { get; set; }

        public ScriptedUSB(Func<string, string> script) : base("scripted")
        {
            m_Script = script;
        }

        /// <summary>Answers an empty line with a prompt and each command with its scripted reply.</summary>
        public static ScriptedUSB Terminal(Func<string, string> reply)
        {
            return new ScriptedUSB(line => line == "\r" ? "\r\nUm> " : reply(line.TrimEnd('\r')));
        }

        public int CountOf(string command)
        {
            return Written.Count(w => w == command + "\r");
        }

        public override bool WritePipe(byte[] data, ref long bytesWritten)
        {
            if (FailWrites)
            {
                return false;
            }
            string line = USBDevice.Encoding.GetString(data);
            Written.Add(line);
            byte[] reply = USBDevice.Encoding.GetBytes(m_Script(line) ?? "");
            for (int i = 0; i < reply.Length; i += 15)
            {
                m_Packets.Enqueue(reply.Skip(i).Take(15).ToArray());
            }
            bytesWritten = data.Length;
            return true;
        }

        public override bool ReadPipe(byte[] buffer, ref long bytesRead)
        {
            byte[] packet = m_Packets.Count > 0 ? m_Packets.Dequeue() : new byte[0];
            packet.CopyTo(buffer, 0);
            bytesRead = packet.Length;
            return true;
        }

        public override void Close()
        {
        }
    }
}
