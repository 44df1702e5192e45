/*
 * Checks that a started XapDeviceManager handles a connection report from the shared
 * USBDeviceObserver: it asks the logger for its information, raises Connected and lists the
 * device, then drops the device again on a disconnection report. Report fetches the observer's
 * private ConnectionChanged delegate by reflection and invokes it, so neither hardware nor a scan
 * is involved.
 */
using System.Reflection;
using Xap.Foundation;
using Xap.Foundation.Communications;
using Xunit;

namespace Xap.Tests.Device
{
    public class XapDeviceManagerTests
    {
        /// <summary>Hands the manager's observer a logger change, as its scan does for a plugged-in logger.</summary>
        static void Report(USBDevice device, ConnectionAction action)
        {
            var observer = USBDeviceObserver.GetObserver();
            // The field name must match the observer's private delegate; if it differs, GetField
            // returns null and the call on it throws.
            var handler = (USBDeviceObserver.ConnectionsChangedDelegate)typeof(USBDeviceObserver)
                .GetField("ConnectionChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(observer);
            handler(observer, new DeviceConnectionChangedEventArgs(device, action, true));
        }

        [Fact]
        public void ALoggerFoundIsIdentifiedThenReportedConnected()
        {
            var pipe = ScriptedUSB.Terminal(cmd => cmd == "#LI" ? "dLI=XAP,16,1,1.02,1.00,1.01,40712\r\nUm> " : null);
            var usb = new USBDevice(pipe);
            var manager = new XapDeviceManager();
            XapDevice connected = null;
            manager.Connected += (s, e) => connected = e.Device;
            manager.Start();
            try
            {
                Report(usb, ConnectionAction.Connected);

                // 40712 is the last field of the scripted #LI reply, so this shows the
                // identification reply was requested and parsed while the connection report was
                // handled.
                Assert.Equal(40712, connected.LoggerInformation.SerialNumber.Value);
                Assert.Equal(new[] { connected }, manager.ConnectedDevices);

                Report(usb, ConnectionAction.Disconnected);
                Assert.Empty(manager.ConnectedDevices);
            }
            finally
            {
                // Stop sits in finally so the started manager does not keep hearing the shared
                // observer after this test.
                manager.Stop(false);
            }
        }
    }
}
