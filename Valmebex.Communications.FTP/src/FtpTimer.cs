/*
 * Pairs a System.Threading.Timer with one FTP setup and a check interval, and reschedules the
 * timer as a one-shot. Start fires it after one second, Restart after the interval, and Stop
 * disables it. Every path clears IsRunning, and each returns false when no timer is attached.
 */
using System;
using System.Threading;
using Valmebex.Utilities;
namespace Valmebex.Communications.FTP {
    public class FtpTimer {
        FtpClientSettings m_ftpSetup;
        Timer m_Timer;
        TimeSpan m_tsInterval;
        bool m_Running;

        public bool IsRunning {
            get { return m_Running; }
            internal set { m_Running = value; }
        }
        public TimeSpan Interval {
            get { return m_tsInterval; }
            set { m_tsInterval = value; }
        }
        public FtpClientSettings FtpSetup {
            get { return m_ftpSetup; }
        }
        public Timer Timer {
            get { return m_Timer; }
            set { m_Timer = value; }
        }

        public FtpTimer(FtpClientSettings a_FtpSetup, Timer a_Timer, TimeSpan a_tsInterval) {
            m_ftpSetup = a_FtpSetup;
            m_Timer = a_Timer;
            m_tsInterval = a_tsInterval;
        }

        /// <summary>
        /// Passing Timeout.Infinite disables the timer; Restart clears the running flag.
        /// </summary>
        public bool Stop() {
            return this.Restart(Timeout.Infinite);
        }

        public bool Start() {
            return this.Restart(1000);
        }

        public bool Restart() {
            // The interval is converted to whole milliseconds; for example, 15 minutes becomes
            // 900000.
            return this.Restart((int)m_tsInterval.TotalMilliseconds);
        }
        public bool Restart(int timeMilliseconds) {
            m_Running = false;
            // An infinite period makes each schedule fire only once, so every later run needs
            // another Restart.
            return (m_Timer != null && m_Timer.Change(timeMilliseconds, Timeout.Infinite));
        }
    }
}
