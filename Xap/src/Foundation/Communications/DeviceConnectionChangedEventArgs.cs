using System;

namespace Xap.Foundation.Communications
{
    /// <summary>
    /// A logger was connected to or disconnected from the PC.
    /// </summary>
    public class DeviceConnectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The device whose connection changed.
        /// </summary>
        public USBDevice Device { get; private set; }

        /// <summary>
        /// Connected or Disconnected.
        /// </summary>
        public ConnectionAction Action { get; private set; }

        public DeviceConnectionChangedEventArgs(USBDevice device, ConnectionAction action, bool isNewDevice = false)
        {
            Device = device;
            Action = action;
        }
    }
}
