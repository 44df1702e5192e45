namespace Xap.Foundation.Communications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Valmebex.Utilities;
    using Xap.Foundation.Commands;

    /// <summary>
    /// Reports the XAP loggers (through the USB device observer) and the PrimeProbe modules
    /// (through PrimeProbeModule) connected to the PC.
    /// </summary>
    public class XapDeviceManager
    {
        private const string TAG = "XapDeviceManager";

        /// <summary>
        /// Occurs when a logger is connected and its logger information has been read.
        /// </summary>
        public event EventHandler<XapDevice.ConnectionArgs> Connected;

        /// <summary>
        /// Occurs when a PrimeProbe module is found.
        /// </summary>
        public event EventHandler<PrimeProbeConnectionEventArgs> PrimeProbeConnected;

        /// <summary>
        /// Occurs when a PrimeProbe module is removed or stops answering.
        /// </summary>
        public event EventHandler<PrimeProbeConnectionEventArgs> PrimeProbeDisconnected;

        private USBDeviceObserver m_Observer;

        private readonly Dictionary<USBDevice, XapDevice> m_Devices = new Dictionary<USBDevice, XapDevice>();

        /// <summary>
        /// PrimeProbe modules by serial port.
        /// </summary>
        private readonly Dictionary<string, PrimeProbeDevice> m_PrimeProbes = new Dictionary<string, PrimeProbeDevice>();

        /// <summary>
        /// The loggers connected now.
        /// </summary>
        public XapDevice[] ConnectedDevices
        {
            get
            {
                lock (m_Devices)
                {
                    return m_Devices.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts watching for loggers, and reports the PrimeProbe modules already plugged in.
        /// </summary>
        public void Start()
        {
            if (m_Observer == null)
            {
                m_Observer = USBDeviceObserver.GetObserver();
                m_Observer.ConnectionChanged += Observer_ConnectionChanged;
            }
            m_Observer.Start();
            FindPrimeProbes();
        }

        /// <summary>
        /// Stops watching for loggers; with <paramref name="stopDevices"/> the loggers are disconnected
        /// and the PrimeProbe ports closed.
        /// </summary>
        public void Stop(bool stopDevices)
        {
            if (m_Observer != null)
            {
                m_Observer.Stop(stopDevices);
            }
            if (stopDevices)
            {
                lock (m_PrimeProbes)
                {
                    foreach (PrimeProbeDevice probe in m_PrimeProbes.Values)
                    {
                        probe.CloseConnection();
                    }
                }
            }
        }

        /// <summary>
        /// Has the window <paramref name="handle"/> told of USB devices arriving and leaving, and
        /// follows the PrimeProbe modules among them.
        /// </summary>
        public void RegisterForDeviceChange(IntPtr handle)
        {
            PrimeProbeModule.DeviceAttached += PrimeProbeModule_DeviceAttached;
            PrimeProbeModule.DeviceRemoved += PrimeProbeModule_DeviceRemoved;
            PrimeProbeModule.RegisterForDeviceChange(handle);
        }

        /// <summary>
        /// Stops following PrimeProbe modules arriving and leaving.
        /// </summary>
        public void ClearDeviceHandlers()
        {
            PrimeProbeModule.DeviceAttached -= PrimeProbeModule_DeviceAttached;
            PrimeProbeModule.DeviceRemoved -= PrimeProbeModule_DeviceRemoved;
        }

        /// <summary>
        /// Hands a window message on to the USB device notification.
        /// </summary>
        public void RegisterWindowsMessagesHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            PrimeProbeModule.WndProc(hwnd, msg, wParam, lParam);
        }

        private void Observer_ConnectionChanged(object sender, DeviceConnectionChangedEventArgs e)
        {
            if (e.Action == ConnectionAction.Disconnected)
            {
                lock (m_Devices)
                {
                    m_Devices.Remove(e.Device);
                }
                return;
            }

            XapDevice device = new XapDevice(e.Device);
            try
            {
                // Identifies the logger (serial number, type, channels) before anyone sees it.
                device.QueryCommand(device.LoggerInformation);
            }
            catch (XapCommandException ex)
            {
                Log.Error(TAG, "Failed to read the logger information of a connected logger.", ex);
                return;
            }
            lock (m_Devices)
            {
                m_Devices[e.Device] = device;
            }
            Log.Message(TAG, String.Format("Logger {0} connected.", device.LoggerInformation.SerialNumber.Value));
            if (Connected != null)
            {
                Connected(this, new XapDevice.ConnectionArgs(device));
            }
        }

        private void PrimeProbeModule_DeviceAttached(object sender, SerialDeviceEventArgs e)
        {
            FindPrimeProbes();
        }

        /// <summary>
        /// Reports each PrimeProbe module on a serial port not yet known.
        /// </summary>
        private void FindPrimeProbes()
        {
            List<PrimeProbeDevice> found = new List<PrimeProbeDevice>();
            lock (m_PrimeProbes)
            {
                foreach (SerialDeviceEventArgs module in PrimeProbeModule.FindPrimeProbeModules())
                {
                    if (!String.IsNullOrEmpty(module.DeviceCommsPort) && !m_PrimeProbes.ContainsKey(module.DeviceCommsPort))
                    {
                        PrimeProbeDevice probe = new PrimeProbeDevice(module.DeviceCommsPort) { DeviceSerial = module.DeviceSerial };
                        probe.Disconnected += PrimeProbe_Disconnected;
                        m_PrimeProbes.Add(module.DeviceCommsPort, probe);
                        found.Add(probe);
                    }
                }
            }
            foreach (PrimeProbeDevice probe in found)
            {
                if (PrimeProbeConnected != null)
                {
                    PrimeProbeConnected(this, new PrimeProbeConnectionEventArgs(probe));
                }
            }
        }

        /// <summary>
        /// The removal names no port, so the modules whose port has gone are the ones removed.
        /// </summary>
        private void PrimeProbeModule_DeviceRemoved(object sender, SerialDeviceEventArgs e)
        {
            HashSet<string> ports = new HashSet<string>(PrimeProbeModule.FindPrimeProbeModules().Select(p => p.DeviceCommsPort));
            string[] removed;
            lock (m_PrimeProbes)
            {
                removed = m_PrimeProbes.Keys.Where(p => !ports.Contains(p)).ToArray();
            }
            foreach (string port in removed)
            {
                RemovePrimeProbe(port);
            }
        }

        private void PrimeProbe_Disconnected(object sender, EventArgs e)
        {
            string port;
            lock (m_PrimeProbes)
            {
                port = m_PrimeProbes.Where(p => p.Value == sender).Select(p => p.Key).FirstOrDefault();
            }
            if (port != null)
            {
                RemovePrimeProbe(port);
            }
        }

        private void RemovePrimeProbe(string port)
        {
            PrimeProbeDevice probe;
            lock (m_PrimeProbes)
            {
                if (!m_PrimeProbes.TryGetValue(port, out probe))
                {
                    return;
                }
                m_PrimeProbes.Remove(port);
            }
            probe.Disconnected -= PrimeProbe_Disconnected;
            probe.CloseConnection();
            if (PrimeProbeDisconnected != null)
            {
                PrimeProbeDisconnected(this, new PrimeProbeConnectionEventArgs(probe));
            }
        }
    }
}
