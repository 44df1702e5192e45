/*
 * Event arguments for configuration change messages, layered so each level adds detail: a device
 * serial, then a channel index, then either a unit change with its kind and new unit, or a new
 * boost time.
 */
using System;
using Xap.Foundation;
using Valmebex.Data;

namespace Xap.Application.Pages.Programming
{
    public class ConfigChangedArgs : System.EventArgs
    {
        /// <summary>
        /// Serial number of the device whose config has been changed.
        /// </summary>
        public int DeviceSerial
        {
            get;
            set;
        }
    }

    public class ChannelParamChangedArgs : ConfigChangedArgs
    {
        public ChannelIndex Channel { get; set; }
    }

    public class UnitsChangedEventArgs : ChannelParamChangedArgs
    {
        public ConfigUnitType UnitType { get; set; }

        public Unit NewUnit { get; set; }

        /// <summary>
        /// Logging is 0, so Calibration and Totaliser take 1 and 2.
        /// </summary>
        public enum ConfigUnitType : int
        { 
            Logging = 0,
            Calibration,
            Totaliser
        }
    }

    public class BoostTimeChangedEventArgs : ConfigChangedArgs
    {
        public double NewBoostTime { get; set; }
    }
}
