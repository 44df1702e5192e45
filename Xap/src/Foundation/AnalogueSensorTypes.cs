using Xap.Foundation.Communications;
using Xap.Foundation.Commands;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation
{
    /// <summary>
    /// Describes the type of an analogue channel.
    /// </summary>
    public enum AnalogueSensorTypes : byte
    {
        /// <summary>
        /// Analogue input is disabled.
        /// </summary>
        NoSensor = 0,
        /// <summary>
        /// Analogue input is sampled in millivolts.
        /// </summary>
        MilliVolts,
        /// <summary>
        /// Analogue input is sampled in 0 - 2000 mV.
        /// </summary>
        Voltage0To2,
        /// <summary>
        /// Analogue input is sampled in 0 - 5000 mV.
        /// </summary>
        Voltage0To5,
        /// <summary>
        /// Analogue input is sampled in  0 - 10000 mV.
        /// </summary>
        Voltage0To10,
        /// <summary>
        /// Analogue input is sampled in micro amps.
        /// </summary>
        CurrentTransducer
    }
}
