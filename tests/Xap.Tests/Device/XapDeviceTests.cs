/*
 * Tests XapDevice command handling over a USBDevice driven by ScriptedUSB. ScriptedUSB maps each
 * written command to reply text, or null for no reply, and counts or fails writes. The cases cover
 * retrying on a reply for another command, three silent attempts ending in a timeout, device
 * errors and parse failures thrown without retry, a failed file write, and a write failure
 * reported as a disconnect.
 */
using System;
using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap.Foundation.Communications;
using Xunit;

namespace Xap.Tests.Device
{
    public class XapDeviceTests
    {
        [Fact]
        public void QueryCommand_RetriesUntilTheReplyMatchesTheCommand()
        {
            int asked = 0;
            // The first answer belongs to another command, the second is the name.
            var pipe = ScriptedUSB.Terminal(cmd => cmd != "#NAME" ? null
                : ++asked == 1 ? "dLI=XAP,16\r\nUm> " : "dNAME=Reservoir 3\r\nUm> ");
            var logger = new XapDevice(new USBDevice(pipe));
            var name = new Name();

            logger.QueryCommand(name);

            Assert.Equal("Reservoir 3", name.SiteName.Value);
            Assert.Equal(2, pipe.CountOf("#NAME"));
            // A value read from the device does not count as a change.
            Assert.False(name.HasChanges);
        }

        [Fact]
        public void SendCommand_TimesOutAfterThreeSilentAttempts()
        {
            var pipe = ScriptedUSB.Terminal(cmd => null);
            var logger = new XapDevice(new USBDevice(pipe));

            var ex = Assert.Throws<XapCommandException>(() => logger.QueryCommand(new Name()));

            Assert.IsType<TimeoutException>(ex.InnerException);
            // Three writes of #NAME and then a timeout, wrapped in XapCommandException.
            Assert.Equal(3, pipe.CountOf("#NAME"));
        }

        [Fact]
        public void SendCommand_ThrowsTheDeviceErrorWithoutRetrying()
        {
            var pipe = ScriptedUSB.Terminal(cmd => cmd.StartsWith("#FRD=getcfg.txt") ? "dERROR=12,FRD,5\r\nUm> " : null);
            var logger = new XapDevice(new USBDevice(pipe));

            var ex = Assert.Throws<DeviceErrorException>(() => logger.QueryCommand(new FileRead("getcfg.txt")));

            // The test expects the ERROR reply's first field to arrive as INVALID_FILENAME, and no
            // second #FRD is sent.
            Assert.Equal(ErrorCode.INVALID_FILENAME, ex.Error.ErrorType.Value);
            Assert.Single(pipe.Written, w => w.StartsWith("#FRD"));
        }

        [Fact]
        public void SendCommand_ThrowsTheParseFailureOfItsOwnReplyWithoutRetrying()
        {
            var pipe = ScriptedUSB.Terminal(cmd => cmd == "#ACC1" ? "dACC1=1,,,,,99\r\nUm> " : null);
            var logger = new XapDevice(new USBDevice(pipe));

            var ex = Assert.Throws<InvalidFormatException>(() => logger.QueryCommand(new AnalogueChannelConfiguration(1)));

            // Fields count from 0: "1", four empty fields, then "99" at index 5.
            Assert.Equal(5, ex.FieldIndex);
            Assert.Equal(1, pipe.CountOf("#ACC1"));
        }

        [Fact]
        public void WriteFile_ThrowsWhenAPacketOfTheFileFailsToGoOut()
        {
            // The variable is declared first so the lambda can set FailWrites on the same pipe.
            ScriptedUSB pipe = null;
            pipe = ScriptedUSB.Terminal(cmd =>
            {
                // Writes fail after #FWR=cfg.txt is sent, so the file's packets cannot go out.
                pipe.FailWrites = cmd == "#FWR=cfg.txt";
                return null;
            });
            var logger = new XapDevice(new USBDevice(pipe));

            Assert.Throws<XapCommandException>(() => logger.WriteFile("cfg.txt", "NAME=Reservoir 3"));
        }

        [Fact]
        public void SendCommand_OnAGoneDeviceReportsItDisconnected()
        {
            var pipe = ScriptedUSB.Terminal(cmd => null);
            // Every write fails, which the device treats as gone: it raises Disconnected, marks
            // itself not connected, and names itself in the exception.
            pipe.FailWrites = true;
            var logger = new XapDevice(new USBDevice(pipe));
            bool disconnected = false;
            logger.Disconnected += (s, e) => disconnected = true;

            var ex = Assert.Throws<DisconnectedException>(() => logger.QueryCommand(new Name()));

            Assert.Same(logger, ex.Device);
            Assert.True(disconnected);
            Assert.False(logger.Connected);
        }
    }
}
