using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Valmebex.Communications.USB;


namespace Xap.Foundation.Communications
{
    /// <summary>
    /// A class that identifies newly connected units, and signals the rest of the program that units are connected or dis-connected.
    /// This class is instantiated multiple times for multiple GUIDs.
    /// </summary>
    public class USBDeviceObserver
    {
        /// <summary>
        /// The EMC usb device GUID. All EMC devices belong to this ClassGUID class.
        /// </summary>
        public static readonly Guid DEFAULT_DEVICE_GUID = new Guid("{0x58D07210, 0x27C1, 0x11DD, {0xBD, 0x0B, 0x08, 0x59, 0x20, 0x0C, 0x9A, 0x66}}");

        /// <summary>
        /// Private list of the active observation threads. Used to avoid instantiating multiple obserevation threads for one class. (i.e. multiple calls to the low-level code).
        /// Dictionary key is a combination of the device GUID, productID, and vendorID
        /// </summary>
        private static Dictionary<String, Xap.Foundation.Communications.USBDeviceObserver> m_ActiveObservers = new Dictionary<String, Xap.Foundation.Communications.USBDeviceObserver>();

        /// <summary>
        /// padlock object used to syncronise loop process.
        /// </summary>
        private static readonly Object padlock = new Object();

        /// <summary>
        /// The USB Device observation thread
        /// </summary>
        private Thread m_ObservationThread;

        /// <summary>
        /// Flag signal to stop the observation of connected units
        /// </summary>
        private Boolean m_StopUSBScan;

        /// <summary>
        /// Flag indicating if the "Detection" is a newly connected unit.
        /// After a startup pass, the detected units will be regarded as 'new'.
        /// If the loop cycles, any redetected units will not be strictly new - this will change to true 
        /// when the first loop cycles (after the new units are detected) to inform the rest of the program that these units are no longer just connected
        /// </summary>
        private Boolean m_DetectedDevicesAreNew;

        /// <summary>
        /// Enumeration of Currently connected units
        /// </summary>
        public USBDevice[] ConnectedDevices
        {
            // Snapshots the values so callers can enumerate without holding a live view of the
            // dictionary while the observation thread adds or removes entries.
            get
            {
                locker.EnterReadLock();
                try { return m_ConnectedDevices.Values.ToArray(); }
                finally { locker.ExitReadLock(); }
            }
        }

        /// <summary>
        /// Event definition that is raised when a device is connected or disconnected.
        /// </summary>
        public event ConnectionsChangedDelegate ConnectionChanged;

        /// <summary>
        /// Delegate handler declaration for when a device is connected or disconnected
        /// </summary>
        public delegate void ConnectionsChangedDelegate(object sender, DeviceConnectionChangedEventArgs e);

        /// <summary>
        /// Set of Known devices currently connected to the PC
        /// </summary>
        private Dictionary<String, USBDevice> m_ConnectedDevices = new Dictionary<String, USBDevice>();

        /// <summary>
        /// A locker to avoid updating the list while it is being read
        /// </summary>
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim();


        /// <summary>
        /// The unique GUID that the observation loop is searching for
        /// </summary>
        public Guid DeviceGuid { get; private set; }

        /// <summary>
        /// If set, also filters on a Vendor ID. Leave blank or null to ignore vendor IDs.
        /// </summary>
        public String VendorID { get; private set; }

        /// <summary>
        /// If set, also filters on a Product ID. Leave blank or null to ignore product IDs.
        /// </summary>
        public String ProductID { get; private set; }

        /// <summary>
        /// Private observer class constructor.
        /// Use GetObserver(..) to instantiate the device observer.
        /// </summary>
        private USBDeviceObserver(Guid deviceGuid, String vendorID, String productID)
        {
            this.DeviceGuid = deviceGuid;
            this.ProductID = productID;
            this.VendorID = vendorID;
        }

        /// <summary>
        /// Gets the observer thread with default EMC device GUID
        /// </summary>
        /// <returns>Running thread </returns>
        public static USBDeviceObserver GetObserver()
        {
            // Null vendor and product IDs add nothing to the registry key, so this always returns
            // the single shared observer for the default class GUID.
            return GetObserver(USBDeviceObserver.DEFAULT_DEVICE_GUID, null, null);
        }

        /// <summary>
        /// Gets the observer thread for the provided thread. If one is already running for the Key (based on GUID, product ID and vendor ID) then the running thread is returned.
        /// </summary>
        /// <param name="deviceGuid">The unique device GUID id used to find the device(s)</param>
        /// <param name="productID">Optional product ID filter</param>
        /// <param name="vendorID">Optional vendor ID filter</param>
        /// <returns>Observation thread object that is running</returns>
        public static USBDeviceObserver GetObserver(Guid deviceGuid, String productID, String vendorID)
        {
            //Key is to identify unique instances if this was called previously
            String key = deviceGuid.ToString() + (productID ?? String.Empty) + (vendorID ?? String.Empty);

            //Lock this method
            lock (padlock)
            {
                //If an observer is already created for a GUID, return this device. To call another threads you must dispose of the running thread first.
                if (m_ActiveObservers.ContainsKey(key))
                {
                    // A registered observer is started again before being returned; Start only
                    // launches the thread when it is not already alive.
                    m_ActiveObservers[key].Start();
                    return m_ActiveObservers[key];
                }
                else
                {
                     //Otherwise assign the GUID and intialise the thread
                    var newObserver = new USBDeviceObserver(deviceGuid, vendorID, productID);

                    // The registry holds every observer for the life of the process; nothing shown
                    // here ever removes an entry.
                    m_ActiveObservers.Add(key, newObserver);
                    // A newly created observer is returned without being started, so the caller
                    // must call Start before any detection happens.
                    return newObserver;
                }
            }
        }

        /// <summary>
        /// Starts an observation thread for the current GUID, if it is not already running.
        /// </summary>
        public void Start()
        {
            // A new thread object is created whenever none is alive, since a finished thread
            // cannot be started again.
            if (this.m_ObservationThread == null || !this.m_ObservationThread.IsAlive)
            {
                this.m_ObservationThread = new Thread(this.USBDeviceDetectionLoop);
            }

            // A Thread cannot be started a second time, so this guard stops a repeat Start from
            // throwing while the loop is still running.
            if (!m_ObservationThread.IsAlive)
            {
                m_ObservationThread.Name = "USB Device Observation Thread: " + this.DeviceGuid.ToString();
                this.m_ObservationThread.Start();
            }
        }

        /// <summary>
        /// Stops the observation thread for this GUID, and optionally Disconnects all connected devices too
        /// </summary>
        public void Stop(Boolean stopDevices)
        {
            // The loop only checks this flag between passes, so a scan already in progress,
            // including its 200 ms sleep, finishes before the thread exits.
            this.m_StopUSBScan = true;

            if (stopDevices)
            {
                // Iterates over a copy because DisconnectUSBDevice removes each entry from the
                // dictionary inside the loop.
                KeyValuePair<String, USBDevice>[] snapshot;
                locker.EnterReadLock();
                try { snapshot = m_ConnectedDevices.ToArray(); }
                finally { locker.ExitReadLock(); }
                foreach (var item in snapshot)
                {
                    if (item.Value != null)
                    {
                        USBDevice device = item.Value;
                        DisconnectUSBDevice(device);
                    }
                }
            }
        }

        /// <summary>
        /// The USB Device Detection loop. Driven from a seperate thread (see this.Start(..) )
        /// </summary>
        private void USBDeviceDetectionLoop()
        {
            // Clearing the flag here lets a stopped observer run again on the next Start, but it
            // also means a Stop issued before the thread starts running is lost.
            this.m_StopUSBScan = false;
            while (!this.m_StopUSBScan)
            {
                    String[] hidDevices = WinUSB.GetConnectedDevicePaths(this.DeviceGuid);

                    // New connections are handled before disconnections so that one path list from
                    // WinUSB drives both passes of each scan.
                    this.ProcessNewConnections(hidDevices);
                    this.ProcessDisconnections(hidDevices);

                    // Units found on the first pass are reported with this flag still false; every
                    // unit found after that pass is reported with it set to true.
                    this.m_DetectedDevicesAreNew = true;
                    // The 200 ms pause sets how quickly plugging or unplugging a unit is noticed.
                    Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Process disconnections
        /// </summary>
        /// <param name="devicePaths"></param>
        private void ProcessDisconnections(string[] devicePaths)
        {
            // A left outer join that keeps only known paths with no match in the current scan,
            // i.e. units that have been unplugged.
            var disconnections = from cd in m_ConnectedDevices.Keys
                                 join path in devicePaths on cd equals path into temp
                                 from last in temp.DefaultIfEmpty()
                                 where last == null
                                 select new { cd = cd, Device = m_ConnectedDevices[cd] };

            // ToArray fixes the result before DisconnectUSBDevice removes entries, so the deferred
            // query is not enumerated while the dictionary changes.
            foreach (var cd in disconnections.ToArray())
            {
                if (cd.Device != null)
                {
                    DisconnectUSBDevice(cd.Device);
                }
            }
        }

        /// <summary>
        /// Process [potential] new connections
        /// </summary>
        /// <param name="devicePaths"></param>
        private void ProcessNewConnections(String[] devicePaths)
        {
            // A left outer join that keeps only scanned paths not yet in the connected set.
            var connections = from path in devicePaths
                              join cd in m_ConnectedDevices.Keys on path equals cd into temp
                              from last in temp.DefaultIfEmpty()
                              where last == null
                              select new { Path = path, nothing = last };
            foreach (var item in connections)
            {
                var p = item.Path;
                // Paths whose vendor or product ID does not match stay out of the connected set,
                // so they are checked again on every pass.
                if (!m_ConnectedDevices.ContainsKey(p) && WinUSBDevice.CheckIDs(p, this.VendorID, this.ProductID))
                {
                    // A null result means the device could not be opened on this pass, and it will
                    // be tried again on the next scan.
                    WinUSBDevice winDevice = WinUSBDevice.InitialiseDevice(p);
                    if (winDevice != null)
                    {
                        // Insertions and removals take the write lock, so callers reading
                        // ConnectedDevices never see the dictionary mid-change.
                        locker.EnterWriteLock();
                        USBDevice userDevice = new USBDevice(winDevice);
                        m_ConnectedDevices.Add(p, userDevice);
                        locker.ExitWriteLock();

                        //Subscribe to the disconnected event
                        userDevice.Disconnected += USBDevice_Disconnected;

                        // Blocks the observation thread until the unit responds, so the Connected
                        // event is only raised once the unit is ready.
                        userDevice.WaitForPrompt();
                        FireDetectedEvent(userDevice, m_DetectedDevicesAreNew);
                    }
                }
            }
        }

        /// <summary>
        /// Disconnect a connected XapJet.
        /// </summary>
        /// <param name="device"></param>
        private void DisconnectUSBDevice(USBDevice device)
        {
            // Subscribers are notified before the handle is closed, so they can still reach the
            // device during their handling.
            device.NotifyDisconnected();
            device.WinUSBDevice.Close();
            // Entries are keyed by device path, so the same path is used to remove the entry.
            locker.EnterWriteLock();
            try { m_ConnectedDevices.Remove(device.WinUSBDevice.Path); }
            finally { locker.ExitWriteLock(); }

            if (this.ConnectionChanged != null)
            {
                this.ConnectionChanged(this, new DeviceConnectionChangedEventArgs(device, ConnectionAction.Disconnected));
            }

        }

        /// <summary>
        /// A new device has been detected. Add it to the referenced HIDDevice pool.
        /// </summary>
        private void NewDevice(String path)
        {
            WinUSBDevice device;

            if (WinUSBDevice.CheckIDs(path, this.VendorID, this.ProductID))
            {
                //Query the device to see if it has been fully initialised.
                device = WinUSBDevice.InitialiseDevice(path);
                if (device != null)
                {
                    USBDevice userDevice = new USBDevice(device);

                    //The windows codes sometimes detect the device before it is fully initialised
                    //which results in it all falling apart from here.
                    Xap.Foundation.Commands.LoggerInformation testDevice = new Xap.Foundation.Commands.LoggerInformation();
                    // The device is only added if it gives a parseable reply to the "#LI" query,
                    // which filters out units that are not yet fully initialised.
                    if (testDevice.TryParse(userDevice.WriteStringForResponse("#LI"), true))
                    {
                        m_ConnectedDevices.Add(path, userDevice);

                        //Subscribe to the disconnected event
                        userDevice.Disconnected += USBDevice_Disconnected;

                        FireDetectedEvent(userDevice, m_DetectedDevicesAreNew);
                    }
                }
            }
        }

        /// <summary>
        /// Fires the delegate that a new Device has been attached to the device observer
        /// </summary>
        /// <param name="a_NewDevice"></param>
        private void FireDetectedEvent(USBDevice a_NewDevice, Boolean a_IsNewDevice)
        {
                if (this.ConnectionChanged != null)
                {
                    this.ConnectionChanged(this, new DeviceConnectionChangedEventArgs(a_NewDevice, ConnectionAction.Connected, a_IsNewDevice));
                }
        }

        /// <summary>
        /// Event fired when a connected device has been removed.
        /// </summary>
        /// <param name="disconnectedDevice"></param>
        private void USBDevice_Disconnected(USBDevice disconnectedDevice)
        {
            if (this.ConnectionChanged != null)
            {
                this.ConnectionChanged(this, new DeviceConnectionChangedEventArgs(disconnectedDevice, ConnectionAction.Disconnected));
            }

            // The event is raised before the entry is removed, so handlers that read
            // ConnectedDevices still see this device listed.
            locker.EnterWriteLock();
            try { m_ConnectedDevices.Remove(disconnectedDevice.WinUSBDevice.Path); }
            finally { locker.ExitWriteLock(); }
        }
    }
}
