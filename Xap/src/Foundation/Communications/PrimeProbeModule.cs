using System;
using Valmebex.Utilities;
using System.IO.Ports;
using System.Text.RegularExpressions;
using USBClassLibrary;
using System.Collections.Generic;
using System.Threading;

namespace Xap.Foundation.Communications
{
    /// <summary>
    /// Wraps one serial connection to a PrimeProbe2 module and also relays USB attach and remove
    /// notifications through static events shared by all instances.
    /// </summary>
    public class PrimeProbeModule
    {

        /// <summary>
        /// Event handler for device attached event.
        /// </summary>
        public static event EventHandler<SerialDeviceEventArgs> DeviceAttached;


        /// <summary>
        /// Event handler for device removed event.
        /// </summary>
        public static event EventHandler<SerialDeviceEventArgs> DeviceRemoved;

        /// <summary>
        /// Compared as uppercase hex without leading zeros, so device names are matched on "403"
        /// and "6001" as substrings.
        /// </summary>
        private const uint PRIMEPROBE_VID = 0x403;    //Vendor ID value 
        private const uint PRIMEPROBE_PID = 0x6001;    //Product ID value

        /// <summary>
        /// Name of the COM port.
        /// </summary>
        private string com_port_name = string.Empty;

        private const string TAG = "PrimeProbeModule";

        /// <summary>
        /// Initializes a new instance of the <see cref="PrimeProbeModule"/> class.
        /// </summary>
        /// <param name="comPort">The com port.</param>
        public PrimeProbeModule(string comPort)
        {
            // An empty name makes OpenCOM look the port up from the attached device.
            com_port_name = comPort;
        }

        /// <summary>
        /// Register this application for device change notification.
        /// </summary>
        /// <param name="hRecipent">The hR recipent.</param>
        /// <returns></returns>
        public static bool RegisterForDeviceChange(IntPtr hRecipent)
        {
            // Handlers are added on every call, so calling this more than once raises
            // DeviceAttached and DeviceRemoved once per registration.
            USBClass.USBDeviceAttached += new USBClass.USBDeviceEventHandler(UsbComPort_USBDeviceAttached);
            USBClass.USBDeviceRemoved += new USBClass.USBDeviceEventHandler(USBClass_USBDeviceRemoved);
            // Notifications only arrive if the recipient window's messages are passed on through
            // WndProc.
            return USBClass.RegisterForDeviceChange(true, hRecipent);
        }


        /// <summary>
        /// Forwards native Windows messages to the USB device notification handler.
        /// </summary>
        /// <param name="hwnd">The hwnd.</param>
        /// <param name="msg">The MSG.</param>
        /// <param name="wParam">The w param.</param>
        /// <param name="lParam">The l param.</param>
        public static void WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            USBClass.ProcessWindowsMessage(hwnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Handler for device attached event
        /// </summary>
        /// <param name="sender">Potential parameters</param>
        /// <param name="e">Event arguments containing PID, VID and Device Path.</param>
        private static void UsbComPort_USBDeviceAttached(object sender, USBClass.USBDeviceEventArgs e)
        {
            //PrimeProbe2 SERIAL DEVICE FOUND
            if (e.DeviceName.Contains((PRIMEPROBE_VID).ToString("X")))
            {
                // Both IDs must appear in the device name; the checks are plain substring tests,
                // not a parse of the path.
                if (e.DeviceName.Contains((PRIMEPROBE_PID).ToString("X")))
                {
                    // The event carries the fixed model name, not a per-unit serial, so handlers
                    // cannot tell two probes apart.
                    var serial = "PrimeProbe2";

                    // Copy-free null check; a handler removed on another thread between check and
                    // call could still race.
                    if (DeviceAttached != null)
                    {
                        DeviceAttached(null, new SerialDeviceEventArgs() { DeviceSerial = serial });
                    }
                }
            }
        }


        /// <summary>
        /// Handler for device removed event
        /// </summary>
        /// <param name="sender">Potential parameters</param>
        /// <param name="e">Event arguments containing PID, VID and Device Path.</param>
        private static void USBClass_USBDeviceRemoved(object sender, USBClass.USBDeviceEventArgs e)
        {
            //PrimeProbe2 SERIAL DEVICE FOUND
            if (e.DeviceName.Contains((PRIMEPROBE_VID).ToString("X")))
            {
                // Same VID and PID substring match as the attach handler, so any matching device
                // removal is reported.
                if (e.DeviceName.Contains((PRIMEPROBE_PID).ToString("X")))
                {
                    var serial = "PrimeProbe2";

                    // Raised with a null sender since the event is static.
                    if (DeviceRemoved != null)
                    {
                        DeviceRemoved(null, new SerialDeviceEventArgs() { DeviceSerial = serial });
                    }
                }
            }
        }

        /// <summary>
        /// Finds a PrimeProbe2 device and returns a <see cref="SerialDeviceEventArgs"/> object.
        /// </summary>
        /// <returns>SerialDeviceEventArgs object which contains the COM port of the device found, null otherwise</returns>
        static private SerialDeviceEventArgs FindPrimeProbeModule()
        {
            var deviceSerial = new USBClass.DeviceProperties();
            // Only used in the log text below; the path is never matched against this pattern.
            var invalidSerialiser = new Regex(@"(?<deviceSerial>[0-9a-fA-F]+-[0-9a-fA-F]+-[0-9a-fA-F]+)");

            // Returns the first matching device only; FindPrimeProbeModules returns all of them.
            if (USBClass.GetUSBDevice(PRIMEPROBE_VID, PRIMEPROBE_PID, ref deviceSerial, true, true))
            {
                try
                {
                    // Rechecks the instance path because the lookup result is logged rather than
                    // trusted when the IDs are absent.
                    if ((deviceSerial.DeviceInstancePath.Contains((PRIMEPROBE_VID).ToString("X"))) && (deviceSerial.DeviceInstancePath.Contains((PRIMEPROBE_PID).ToString("X"))))
                    {
                        var deviceID = ("PrimeProbe2");

                        return new SerialDeviceEventArgs()
                        {
                            DeviceCommsPort = deviceSerial.COMPort,
                            DeviceSerial = deviceID
                        };
                    }

                    Log.Message(TAG, String.Format("DeviceInstancePath {0} does not contain VID: {1} or PID: {2} or fails to match the pattern: {3}",deviceSerial.DeviceInstancePath, PRIMEPROBE_VID.ToString("X"), PRIMEPROBE_PID.ToString("X"), invalidSerialiser.ToString()));
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, ex);
                }
            }
            else
            {
                Log.Message(TAG, "No PrimeProbe2 device found");
            }

            // Null means no usable device; callers dereferencing DeviceCommsPort must catch the
            // resulting exception.
            return null;
        }

        /// <summary>
        /// Finds PrimeProbe2 devices and returns a <see cref="SerialDeviceEventArgs"/> object for each.
        /// </summary>
        /// <returns>The PrimeProbe2 devices found.</returns>
        static public IEnumerable<SerialDeviceEventArgs> FindPrimeProbeModules()
        {
            List<SerialDeviceEventArgs> deviceEventArgsList = new List<SerialDeviceEventArgs>();
            // Enumerated inside the try so a failure while iterating a lazy sequence is logged
            // instead of thrown.
            IEnumerable<USBClass.DeviceProperties> deviceResult = USBClass.GetUSBDevices(PRIMEPROBE_VID, PRIMEPROBE_PID, true, true);
            try
            {
                foreach (USBClass.DeviceProperties deviceSerial in deviceResult)
                {
                    string deviceID;
                    if (deviceSerial.DeviceInstancePath.Contains((PRIMEPROBE_VID).ToString("X")))
                    {
                        if (deviceSerial.DeviceInstancePath.Contains((PRIMEPROBE_PID).ToString("X")))
                        {
                            deviceID = "PrimeProbe2";
                            deviceEventArgsList.Add(
                            new SerialDeviceEventArgs()
                                {
                                    DeviceCommsPort = deviceSerial.COMPort,
                                    DeviceSerial = deviceID,
                                    DevicePath = deviceSerial.DevicePath
                                }
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the scan, so devices after a failing entry are dropped while
                // earlier ones are still returned.
                Log.Message(TAG, "No PrimeProbe2 device found");
                Log.Error(TAG, ex);
            }

            // Never null; empty when no device matched or the scan failed.
            return deviceEventArgsList;
        }

        /// <summary>
        /// Finds the COM port attached to a specific device serial number.
        /// </summary>
        /// <param name="deviceSerial">The device serial.</param>
        /// <returns></returns>
        public static string FindComPortBySerial(string deviceSerial)
        {
            var deviceProperties = new USBClass.DeviceProperties();

            // The serial argument is passed as the instance path to match.
            if (USBClass.GetUSBDeviceByInstancePath(PRIMEPROBE_VID, PRIMEPROBE_PID, deviceSerial ,
                                                    ref deviceProperties ,true ,true))
            {
                return deviceProperties.COMPort;
            }
            else
            {
                // Empty string, not null, signals that no device matched.
                return string.Empty;
            }
        }
        #region "Communications Code"

        private SerialPort comport;

        /// <summary>
        /// Tries to open the connection to primeprobe module on port
        /// <see cref="com_port_name">com_port_name</see> or a port set by the user.
        /// </summary>
        /// <returns>Returns whether the comms have been opened sucessfully.</returns>
        public bool OpenCOM()
        {
            // FindPrimeProbeModule returning null throws here, which is caught and leaves the name
            // empty.
            if (com_port_name == string.Empty)
            {
                try
                {
                    com_port_name = FindPrimeProbeModule().DeviceCommsPort;
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, ex);
                }
            }

            // Checked again because the lookup above may have failed.
            if (com_port_name == string.Empty)
            {
                return false;
            }

            // 38400 baud, 8 data bits, no parity, one stop bit.
            comport = new SerialPort(com_port_name, 38400, Parity.None, 8, StopBits.One);

            try
            {
                comport.Open();

            }
            catch (Exception ex)
            {
                // The stored port may be stale after the probe was replugged on another COM
                // number, so the device is looked up again and the open retried once.
                try
                {
                    com_port_name = FindPrimeProbeModule().DeviceCommsPort;
                }
                catch (Exception e)
                {

                    Log.Error(TAG, e);
                }
                // The lookup can only set a non-empty name, so this is reached when the port was
                // empty to begin with and the lookup threw.
                if (com_port_name == string.Empty)
                {
                    Log.Error(TAG, ex);
                    return false;
                }
                try
                {
                    comport.PortName = com_port_name;
                    comport.Open();
                }
                catch (UnauthorizedAccessException uex)
                {
                    // Access denied usually means another connection already holds the port, so
                    // this attempt gives up rather than retrying.
                    Log.Error(TAG, uex.Message + "The connection to primeprobe is attempted 3 times, if a previous connection has access to the port, this current thread should fail and abort its own attempt at connecting");

                    return false;
                }
                catch (Exception)
                {
                    // Logs the first open failure, not the retry's exception.
                    Log.Error(TAG, ex);
                    return false;
                }
            }
            // Pulses DTR for about 10 ms, then drops any bytes received before or during the pulse
            // so later reads start clean.
            comport.DtrEnable = true;
            Thread.Sleep(10);
            comport.DtrEnable = false;
            comport.DiscardInBuffer();
            // Must match the module's line ending or ReadLine will wait until the timeout.
            comport.NewLine = "\r\n";
            return true;
        }

        /// <summary>
        /// Event handler for the port data received.
        /// Signals the dataArrived.
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        private void comport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Not subscribed to the port anywhere in this class, so the event is only set if wired
            // up elsewhere.
            dataArrived.Set();
        }

        /// <summary>
        /// Closes and releases all resources to the open port.
        /// </summary>
        public void CloseCOM()
        {
            // Close exceptions are swallowed so callers can always call this during cleanup.
            if (comport != null && comport.IsOpen)
            {
                try
                {
                    comport.Close();
                }
                catch (Exception)
                {
                    // ignored
                }

            }
        }

        /// <summary>
        /// Sends connection check to the module.
        /// Raises the device removed event if the module does not answer.
        /// </summary>
        public void IsConnected()
        {
            // Opens the port on demand; if that fails nothing is raised, so a missing device is
            // not reported here.
            if (comport == null || !comport.IsOpen)
            {
                if (!OpenCOM())
                {
                    return; // so the event won't fire.
                }
            }

            try
            {
                // The module is expected to answer a bare carriage return with a line within 2000
                // ms; silence is treated as removal.
                comport.Write("\r");
                comport.ReadTimeout = 2000;
                comport.ReadLine();
            }
            catch (TimeoutException te)
            {
                // Only a timeout raises removal; other I/O exceptions propagate to the caller.
                var deviceID = ("PrimeProbe2");

                if (DeviceRemoved != null)
                {
                    DeviceRemoved(null, new SerialDeviceEventArgs() { DeviceSerial = deviceID });
                }
            }
        }

        /// <summary>
        /// Sends two carriage returns, then up to three "###" lines, and returns true only if the
        /// last of the three was echoed.
        /// </summary>
        public bool WakeUpLogger()
        {
            bool sentChar = false;
            if (comport == null || !comport.IsOpen)
            {
                if (!OpenCOM())
                {
                    return false;
                }
            }

            try
            {
                comport.Write("\r");
                // Two returns are sent and two lines read: one for the command prompt and one for
                // the echo.
                comport.Write("\r");
                comport.ReadTimeout = 5000;
                comport.ReadLine(); // Will wait for a command handling character
                comport.ReadLine(); // echoed back
            }
            catch (TimeoutException te)
            {
                // ignored
            }

            // Now wake up the terminal
            int sentTime = 3;
            // The loop always runs three times; a success followed by a timeout still returns
            // false.
            while (sentTime-- > 0)
                try
                {
                    System.Threading.Thread.Sleep(100);
                    // Three '#' characters followed by CR LF.
                    string commString = string.Format("{0}{0}{0}{1}{2}", '#', (char)13, (char)10);
                    comport.Write(commString);
                    System.Threading.Thread.Sleep(100);
                    comport.ReadLine(); //echoed
                    sentChar = true;
                }
                catch (TimeoutException te)
                {
                    sentChar = false;
                    // ignored
                }

            return sentChar;
        }

        /// <summary>
        /// Static, so it is shared by every instance and port.
        /// </summary>
        private static AutoResetEvent dataArrived = new AutoResetEvent(false);

        /// <summary>
        /// Sends command to the module and stores the response.
        /// </summary>
        /// <param name="command">The command to send to the module.</param>
        /// <param name="response">The out string of the response from the module.</param>
        /// <returns>true if command was successfully sent and received.</returns>
        public bool SendCommand(string command, out string response)
        {
            // The first line read is discarded as the echo of the command; the second line is the
            // reply.
            var reply = "";

            if (comport == null || !comport.IsOpen)
            {
                if (!OpenCOM())
                {
                    response = "";
                    return false;
                }
            }

            // The command is written as given; the caller must include any line terminator the
            // module expects.
            comport.Write(command);

            comport.ReadTimeout = 5000;
            // Gives the module 100 ms to start answering before the 5000 ms line reads.
            System.Threading.Thread.Sleep(100);
            try
            {
                comport.ReadLine();
                reply = comport.ReadLine();
            }

            catch (TimeoutException te)
            {
                Log.Error(TAG, "Operation timed out while reading response from primeprobe 2 for command  " + command + "Will attempt again...");
                response = "";
                // Closing after a timeout makes the next call reopen and reset the port.
                CloseCOM();
                return false;
            }
            // Trimmed so trailing spaces or stray CR characters do not reach callers.
            reply = reply.Trim();
            response = reply;

            return true;
        }

        /// <summary>
        /// Waits for port to raise DataReceived event.
        /// </summary>
        /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
        private static void WaitForData(int millisecondsTimeout)
        {
            // The timeout argument is not passed on, so this blocks until the event is set.
            dataArrived.WaitOne();
        }

        /// <summary>
        /// Event handler for when the port signals it has received data.
        /// Signals the dataArrived event.
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        private static void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            dataArrived.Set();
        }
        #endregion
    }
}
