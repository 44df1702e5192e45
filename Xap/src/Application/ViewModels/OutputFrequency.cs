using Valmebex.MVVM;
using Xap.Properties;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// The maximum output frequency of the Prime Probe 2, chosen by the logger it feeds. The
    /// custom entry has frequency 0: the user then types the maximum frequency.
    /// </summary>
    public class OutputFrequency : ViewModel
    {
        public enum FrequencyLoggerEnum { PrimeLog32, XiLog10, CustomOutput };

        /// <summary>
        /// The frequency sent to the probe.
        /// </summary>
        public int Frequency
        {
            get
            {
                switch (m_Logger)
                {
                    case FrequencyLoggerEnum.PrimeLog32:
                        return 32;
                    case FrequencyLoggerEnum.XiLog10:
                        return 10;
                    default:
                        return 0;
                }
            }
        }

        public OutputFrequency(FrequencyLoggerEnum logger)
        {
            m_Logger = logger;
        }

        public override string ToString()
        {
            switch (m_Logger)
            {
                case FrequencyLoggerEnum.PrimeLog32:
                    return Resources.s32Frequency;
                case FrequencyLoggerEnum.XiLog10:
                    return Resources.s10Frequency;
                default:
                    return Resources.sCustomOutputValue;
            }
        }

        FrequencyLoggerEnum m_Logger;
    }
}
