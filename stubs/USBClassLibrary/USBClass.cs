// Stand-in for USBClassLibrary (outside code that no registry serves): finds USB serial devices by
// vendor and product id on the machine it runs on and tells of USB devices arriving and leaving.
// Windows: the registry's device enumeration (USB and FTDIBUS) and WM_DEVICECHANGE notifications.
// Linux (Mono): /sys/bus/usb/devices, and a poll of it once a second for arrivals and removals.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace USBClassLibrary
{
    public class USBClass
    {
        public delegate void USBDeviceEventHandler(object sender, USBDeviceEventArgs e);

        public static event USBDeviceEventHandler USBDeviceAttached;
        public static event USBDeviceEventHandler USBDeviceRemoved;

        public class USBDeviceEventArgs : EventArgs
        {
            /// <summary>Device interface path (Windows) or instance path (Linux) of the device.</summary>
            public string DeviceName { get; set; }
        }

        public class DeviceProperties
        {
            /// <summary>e.g. USB\VID_0403&amp;PID_6001\A700ABCD</summary>
            public string DeviceInstancePath { get; set; }
            /// <summary>e.g. COM4 or /dev/ttyUSB0</summary>
            public string COMPort { get; set; }
            /// <summary>Registry key or /sys directory of the device.</summary>
            public string DevicePath { get; set; }
        }

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        private const string SYS_USB = "/sys/bus/usb/devices";

        private static IntPtr s_Notification = IntPtr.Zero;
        private static Timer s_Poll;
        private static HashSet<string> s_Present;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, ref DEV_BROADCAST_DEVICEINTERFACE filter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Starts (or with register false stops) the arrival and removal notifications: on Windows to the
        /// window hRecipient, which hands its messages to ProcessWindowsMessage; elsewhere by polling.
        /// </summary>
        public static bool RegisterForDeviceChange(bool register, IntPtr hRecipient)
        {
            if (!IsWindows)
            {
                if (register && s_Poll == null)
                {
                    s_Present = new HashSet<string>(FindDevices(null, null, false).Select(p => p.DeviceInstancePath));
                    s_Poll = new Timer(Poll, null, 1000, 1000);
                }
                else if (!register && s_Poll != null)
                {
                    s_Poll.Dispose();
                    s_Poll = null;
                }
                return true;
            }
            if (!register)
            {
                bool done = s_Notification == IntPtr.Zero || UnregisterDeviceNotification(s_Notification);
                s_Notification = IntPtr.Zero;
                return done;
            }
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            filter.dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE;
            s_Notification = RegisterDeviceNotification(hRecipient, ref filter, 0);
            return s_Notification != IntPtr.Zero;
        }

        /// <summary>
        /// Raises USBDeviceAttached or USBDeviceRemoved for a WM_DEVICECHANGE arrival or removal message.
        /// </summary>
        public static void ProcessWindowsMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            int change = wParam.ToInt32();
            if (msg != WM_DEVICECHANGE || lParam == IntPtr.Zero || (change != DBT_DEVICEARRIVAL && change != DBT_DEVICEREMOVECOMPLETE)
                || Marshal.ReadInt32(lParam, 4) != DBT_DEVTYP_DEVICEINTERFACE)
            {
                return;
            }
            string name = Marshal.PtrToStringAuto(new IntPtr(lParam.ToInt64() + Marshal.OffsetOf(typeof(DEV_BROADCAST_DEVICEINTERFACE), "dbcc_name").ToInt64()));
            Raise(change == DBT_DEVICEARRIVAL ? USBDeviceAttached : USBDeviceRemoved, name);
        }

        /// <summary>
        /// The first device with the vendor and product id; false when there is none.
        /// </summary>
        public static bool GetUSBDevice(uint vid, uint pid, ref DeviceProperties properties, bool getCOMPort, bool presentOnly)
        {
            DeviceProperties found = GetUSBDevices(vid, pid, getCOMPort, presentOnly).FirstOrDefault();
            if (found != null)
            {
                properties = found;
            }
            return found != null;
        }

        /// <summary>
        /// The device with the vendor and product id whose instance path holds instancePath.
        /// </summary>
        public static bool GetUSBDeviceByInstancePath(uint vid, uint pid, string instancePath, ref DeviceProperties properties, bool getCOMPort, bool presentOnly)
        {
            DeviceProperties found = GetUSBDevices(vid, pid, getCOMPort, presentOnly)
                .FirstOrDefault(p => p.DeviceInstancePath.IndexOf(instancePath, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found != null)
            {
                properties = found;
            }
            return found != null;
        }

        /// <summary>
        /// The USB serial devices with the vendor and product id; with presentOnly only those whose port exists now.
        /// </summary>
        public static IEnumerable<DeviceProperties> GetUSBDevices(uint vid, uint pid, bool getCOMPort, bool presentOnly)
        {
            List<DeviceProperties> devices = FindDevices(vid, pid, true);
            if (presentOnly)
            {
                HashSet<string> ports = new HashSet<string>(IsWindows ? SerialPort.GetPortNames() : devices.Select(p => p.COMPort).Where(File.Exists), StringComparer.OrdinalIgnoreCase);
                devices = devices.Where(p => p.COMPort != null && ports.Contains(p.COMPort)).ToList();
            }
            if (!getCOMPort)
            {
                devices.ForEach(p => p.COMPort = null);
            }
            return devices;
        }

        private static List<DeviceProperties> FindDevices(uint? vid, uint? pid, bool serialOnly)
        {
            try
            {
                return IsWindows ? FindInRegistry(vid.Value, pid.Value) : FindInSys(vid, pid, serialOnly);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Security.SecurityException)
            {
                return new List<DeviceProperties>();
            }
        }

        /// <summary>
        /// HKLM\SYSTEM\CurrentControlSet\Enum\USB\VID_xxxx&amp;PID_xxxx\&lt;instance&gt; (CDC) and
        /// Enum\FTDIBUS\VID_xxxx+PID_xxxx+&lt;serial&gt;\0000 (FTDI), port in "Device Parameters\PortName".
        /// </summary>
        private static List<DeviceProperties> FindInRegistry(uint vid, uint pid)
        {
            List<DeviceProperties> devices = new List<DeviceProperties>();
            string ids = string.Format("VID_{0:X4}&PID_{1:X4}", vid, pid);
            using (RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum"))
            {
                foreach (string bus in new[] { "USB", "FTDIBUS" })
                {
                    using (RegistryKey busKey = enumKey == null ? null : enumKey.OpenSubKey(bus))
                    {
                        if (busKey == null)
                        {
                            continue;
                        }
                        foreach (string deviceName in busKey.GetSubKeyNames().Where(n => n.Replace('+', '&').StartsWith(ids, StringComparison.OrdinalIgnoreCase)))
                        {
                            using (RegistryKey deviceKey = busKey.OpenSubKey(deviceName))
                            {
                                foreach (string instance in deviceKey.GetSubKeyNames())
                                {
                                    using (RegistryKey parameters = deviceKey.OpenSubKey(instance + @"\Device Parameters"))
                                    {
                                        string port = parameters == null ? null : parameters.GetValue("PortName") as string;
                                        if (port != null)
                                        {
                                            string instancePath = bus + @"\" + deviceName + @"\" + instance;
                                            devices.Add(new DeviceProperties { DeviceInstancePath = instancePath, COMPort = port, DevicePath = @"HKLM\SYSTEM\CurrentControlSet\Enum\" + instancePath });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// /sys/bus/usb/devices/&lt;dev&gt; with idVendor, idProduct and serial; its tty is
        /// &lt;dev&gt;:&lt;if&gt;/ttyUSBn (usb-serial) or &lt;dev&gt;:&lt;if&gt;/tty/ttyACMn (cdc-acm).
        /// </summary>
        private static List<DeviceProperties> FindInSys(uint? vid, uint? pid, bool serialOnly)
        {
            List<DeviceProperties> devices = new List<DeviceProperties>();
            if (!Directory.Exists(SYS_USB))
            {
                return devices;
            }
            foreach (string device in Directory.GetDirectories(SYS_USB).Where(d => File.Exists(Path.Combine(d, "idVendor"))))
            {
                uint deviceVid = Convert.ToUInt32(File.ReadAllText(Path.Combine(device, "idVendor")).Trim(), 16);
                uint devicePid = Convert.ToUInt32(File.ReadAllText(Path.Combine(device, "idProduct")).Trim(), 16);
                if ((vid.HasValue && vid != deviceVid) || (pid.HasValue && pid != devicePid))
                {
                    continue;
                }
                string serialFile = Path.Combine(device, "serial");
                string instancePath = string.Format(@"USB\VID_{0:X4}&PID_{1:X4}\{2}", deviceVid, devicePid,
                    File.Exists(serialFile) ? File.ReadAllText(serialFile).Trim() : Path.GetFileName(device));
                string tty = Directory.GetDirectories(device, Path.GetFileName(device) + ":*")
                    .SelectMany(i => Directory.GetDirectories(i, "tty*"))
                    .SelectMany(t => Path.GetFileName(t) == "tty" ? Directory.GetDirectories(t) : new[] { t })
                    .Select(Path.GetFileName).FirstOrDefault();
                if (tty != null || !serialOnly)
                {
                    devices.Add(new DeviceProperties { DeviceInstancePath = instancePath, COMPort = tty == null ? null : "/dev/" + tty, DevicePath = device });
                }
            }
            return devices;
        }

        private static void Poll(object state)
        {
            HashSet<string> present = new HashSet<string>(FindDevices(null, null, false).Select(p => p.DeviceInstancePath));
            foreach (string name in present.Except(s_Present))
            {
                Raise(USBDeviceAttached, name);
            }
            foreach (string name in s_Present.Except(present))
            {
                Raise(USBDeviceRemoved, name);
            }
            s_Present = present;
        }

        private static void Raise(USBDeviceEventHandler handler, string name)
        {
            if (handler != null)
            {
                handler(null, new USBDeviceEventArgs { DeviceName = name });
            }
        }
    }
}
