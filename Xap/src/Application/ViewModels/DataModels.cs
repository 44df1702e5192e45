/*
 * Wraps the probe's insertion point, operating mode and output function enums in small view-model
 * objects whose ToString returns a localized string from Resources, so a list of them can be shown
 * by name while the chosen object still carries the raw enum value. PrimeProbe2ViewModel builds
 * one list for each choice, matches device data against the Point, Characteristic and
 * OutputFunction properties, and reads those properties back when packing data to program the
 * probe. Each object's value is fixed at construction and has no setter.
 */
using Valmebex.MVVM;
using Xap.Properties;


namespace Xap.Application.ViewModels
{
    /// <summary>
    /// The possible positions of Prime Probe 2 insertion
    /// Along the tube
    /// </summary>
    public class InsertionPoint : ViewModel
    {
        /// <summary>
        /// Values 0 to 2 follow list order; PrimeProbe2ViewModel.PopulateValues finds the entry
        /// whose Point equals the device's insertion point, and ProfilingMaths branches on the same
        /// members.
        /// </summary>
        public enum InsertionEnum { CenterLine = 0, OneEigth = 1, SevenEights = 2 };

        public InsertionEnum Point { get { return m_point; } }
        public InsertionPoint(InsertionEnum Position)
        {
            m_point = Position;
        }

        /// <summary>
        /// Maps each member to its resource string; a value outside the three members, reachable
        /// through an int cast, falls to default and returns an empty string.
        /// </summary>
        public override string ToString()
        {
            string returnType = "";

            switch (m_point)
            {
                case InsertionEnum.CenterLine:
                    returnType = Resources.sCenterLine;
                    break;
                case InsertionEnum.OneEigth:
                    returnType = Resources.sOneEigth;
                    break;
                case InsertionEnum.SevenEights:
                    returnType = Resources.sSevenEights;
                    break;
                default:
                    break;
            }

            return returnType;
        }
        InsertionEnum m_point;
    }

    /// <summary>
    /// The Prime Probe 2 has several modes
    /// Easier to use an enum.
    /// Different modes have different power consumptions, lower power -> higher battery life.
    /// </summary>
    public class Mode : ViewModel
    {
        /// <summary>
        /// Numbered 0 to 3 in the order the view model lists them, so its first entry,
        /// ContinousPower, becomes the initial selection.
        /// </summary>
        public enum ModeEnum { ContinousPower = 0, Smart = 1, Average = 2, MaximumLife = 3 };
        public ModeEnum Characteristic { get { return m_mode; } }
        public Mode(ModeEnum characteristic) { m_mode = characteristic; }

        public override string ToString()
        {
            string returnString = "";

            switch (m_mode)
            {
                case ModeEnum.ContinousPower:
                    returnString = Resources.sContinousPower;
                    break;
                case ModeEnum.Smart:
                    returnString = Resources.sSmart;
                    break;
                case ModeEnum.Average:
                    returnString = Resources.sAverage;
                    break;
                case ModeEnum.MaximumLife:
                    returnString = Resources.sMaximumLife;
                    break;
                default:
                    break;
            }
            return returnString;
        }

        ModeEnum m_mode;
    }

    /// <summary>
    /// The Prime Probe 2 has two output functions
    /// Each is independent from the other.
    /// </summary>
    public class Output : ViewModel
    {
        /// <summary>
        /// Members have explicit, non-contiguous values (Off 0, Sign 1, pulse functions 14 to 16),
        /// so declaration order differs from numeric order; lookups elsewhere compare members, not
        /// positions.
        /// </summary>
        public enum OutputEnum { Off = 0, ChannelPulse_Fwd = 14, ChannelPulse_Reverse = 15, ChannelPulse_fwdRev = 16, Sign = 1 };
        public OutputEnum OutputFunction { get { return m_outputFn; } }
        public Output(OutputEnum outputFunction)
        {
            m_outputFn = outputFunction;
        }

        public override string ToString()
        {
            string returnType = "";

            switch (m_outputFn)
            {
                case OutputEnum.Off:
                    returnType = Resources.sOff;
                    break;
                case OutputEnum.ChannelPulse_Fwd:
                    returnType = Resources.sChannelPulsesFwd;
                    break;
                case OutputEnum.ChannelPulse_Reverse:
                    returnType = Resources.sChannelPulsesRev;
                    break;
                case OutputEnum.ChannelPulse_fwdRev:
                    returnType = Resources.sChannelPulsesFwdRev;
                    break;
                case OutputEnum.Sign:
                    returnType = Resources.sSign;
                    break;
                default:
                    break;
            }

            return returnType;
        }

        OutputEnum m_outputFn;

    }
}
