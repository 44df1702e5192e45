/*
 * Small enums for commissioning mode, communication status and method, configuration state, rate
 * logging units, sub-channels and wiring options.
 */
namespace Xap.Foundation
{
    public enum CommissioningModeState
    {
        OFF = 0,
        ON = 1,
        FREIGHTMODE = 2
    }

    public enum CommsStatus
    {
        Local = 0,
        Remote = 1
    }

    public enum CommunicationMethod
    {
        Auto = 0,
        FTP = 1,
        SMS = 2,
        Local = 3
    }

    public enum ConfigState
    {
        Fresh = 0,
        Associated = 1
    }

    public enum RateLoggingEnum
    {
        Cumulative = 0,
        UnitsPerSecond = 1,
        UnitsPerMinute = 2,
        UnitsPerHour = 3
    }

    public enum SubChannel
    {
        A = 0,
        B = 1,
        None = 2
    }

    public enum WiringOptions
    {
        /// <summary>
        /// Values are character codes, so casting 'N', 'F' or 'S' gives these members directly.
        /// </summary>
        Normal = 'N',
        French = 'F',
        NivusFlowSensor = 'S'
    }
}
