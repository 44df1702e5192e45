using System.Threading;
using Valmebex.MVVM;

namespace Xap.Application
{
    /// <summary>
    /// A short message shown by the shell; it closes itself (leaving the shell's queue) once its time,
    /// in milliseconds, has passed after Start.
    /// </summary>
    public class Toast : ViewModel
    {
        public const int SHORT = 2000;
        public const int LONG = 5000;

        private readonly int m_Duration;
        private Timer m_Timer;

        public Toast()
            : this(SHORT)
        {
        }

        public Toast(int duration)
        {
            m_Duration = duration;
        }

        public void Start()
        {
            m_Timer = new Timer(p =>
            {
                m_Timer.Dispose();
                Close();
            });
            m_Timer.Change(m_Duration, Timeout.Infinite);
        }
    }
}
