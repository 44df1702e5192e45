using Valmebex.MVVM;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// One pulse duration the Prime Probe 2 outputs can use, e.g. "16 ms". Its text is what is
    /// sent to and read back from the probe: the duration, a space, then the units.
    /// </summary>
    public class PulseDuration : ViewModel
    {
        public int Duration { get { return m_Duration; } }

        public string Units
        {
            get { return m_Units; }
            set { m_Units = value; OnPropertyChanged(() => Units); }
        }

        /// <summary>
        /// The index is the entry's place in the probe's list, which the list's order already holds.
        /// </summary>
        public PulseDuration(int index, int duration, string units)
        {
            m_Duration = duration;
            m_Units = units;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", m_Duration, m_Units);
        }

        int m_Duration;
        string m_Units;
    }
}
