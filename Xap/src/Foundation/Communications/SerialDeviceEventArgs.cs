using System;

namespace Xap.Foundation.Communications
{
    /// <summary>
    /// A USB serial device (a PrimeProbe module) that was found, attached or removed.
    /// </summary>
    public class SerialDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Name the device is known by ("PrimeProbe2").
        /// </summary>
        public string DeviceSerial { get; set; }

        /// <summary>
        /// The serial port the device is on, e.g. "COM4".
        /// </summary>
        public string DeviceCommsPort { get; set; }

        /// <summary>
        /// The device's path on the system.
        /// </summary>
        public string DevicePath { get; set; }
    }
}
