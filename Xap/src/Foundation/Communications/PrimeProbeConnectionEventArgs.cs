using System;

namespace Xap.Foundation.Communications
{
    /// <summary>
    /// A PrimeProbe module was connected or disconnected.
    /// </summary>
    public class PrimeProbeConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// The module.
        /// </summary>
        public PrimeProbeDevice Device { get; private set; }

        public PrimeProbeConnectionEventArgs(PrimeProbeDevice device)
        {
            Device = device;
        }
    }
}
