/*
 * Drives USBDevice and XapDevice over a ScriptedUSB pipe, which answers each write with a scripted
 * reply and records every write. The tests can therefore check both the exact bytes sent and what
 * comes back. The first test wakes the terminal, sends a command and cuts the reply at the prompt.
 * The second reads a file whose body holds line breaks and high bytes.
 */
using System.Collections.Generic;
using Xap.Foundation;
using Xap.Foundation.Communications;
using Xunit;

namespace Xap.Tests.Device
{
    public class USBDeviceTests
    {
        [Fact]
        public void WriteStringForResponse_WakesTheTerminalAndReturnsTheReplyUpToThePrompt()
        {
            // The scripted reply is 23 bytes, so ScriptedUSB hands it back as a 15-byte and an
            // 8-byte packet, and the device has to join them before it cuts at the prompt.
            var pipe = ScriptedUSB.Terminal(cmd => cmd == "#NAME" ? "dNAME=Reservoir 3\r\nUm> " : null);
            var device = new USBDevice(pipe);
            var echoes = new List<string>();
            device.Activity += (s, e) => { if (e.OutputType == OutputType.Echo) echoes.Add(e.Data); };

            string reply = device.WriteStringForResponse("#NAME");

            Assert.Equal("dNAME=Reservoir 3", reply);
            Assert.Equal(new[] { "\r", "#NAME\r" }, pipe.Written);
            // Only the command is echoed, without its carriage return; the wake-up write raises no
            // echo.
            Assert.Equal(new[] { "#NAME" }, echoes);
            // At the prompt now: the next command is written straight away.
            Assert.Equal("dNAME=Reservoir 3", device.WriteStringForResponse("#NAME"));
            // Three writes in all (one wake-up and two commands) show that no second wake-up was
            // sent.
            Assert.Equal(3, pipe.Written.Count);
        }

        [Fact]
        public void ReadFile_ReturnsTheBinaryContentUpToItsTerminator()
        {
            var content = new byte[] { 0x41, 0x9A, 0xFF, 0x0D, 0x0A, 0x80, 0x42 };
            // The header declares 7 bytes, matching content.Length, and content holds its own CR
            // LF pair, so the assertion fails if reading stops at the first line break inside the
            // body.
            var pipe = ScriptedUSB.Terminal(cmd => cmd == "#frd=A.DLT"
                ? "dFRD=A.DLT,7\r\n" + USBDevice.Encoding.GetString(content) + "\0\r\nUm> "
                : null);
            var logger = new XapDevice(new USBDevice(pipe));

            long size;
            string data = logger.ReadFile("A.DLT", out size);

            Assert.Equal(7, size);
            Assert.Equal(content, USBDevice.Encoding.GetBytes(data));
        }
    }
}
