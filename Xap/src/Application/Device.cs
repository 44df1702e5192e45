using Valmebex.Utilities;
using Valmebex.MVVM.Messaging;
using Xap.Foundation;
using Xap.Foundation.Communications;

namespace Xap.Application
{
    /// <summary>
    /// Owns a single device manager and reposts its connection events through the Mediator.
    /// </summary>
    public class Device
    {
        public const string LOGGER_FAMILY = "Xap";
        //Hiding this away since there's no need to call it outside of this class
        private static XapDeviceManager m_Manager = null;
        /// <summary>
        /// Obtains an instance of the device manager for the XAP logger.
        /// </summary>
        public static XapDeviceManager Manager
        {
            get
            {
                // Double-checked so the manager and its handlers are created and hooked up only
                // once.
                if (m_Manager == null)
                {
                    lock (padlock)
                    {
                        if (m_Manager == null)
                        {
                            m_Manager = new XapDeviceManager();
                            m_Manager.Connected += m_Manager_Connected;
                            m_Manager.PrimeProbeConnected += m_Manager_Probe_Connected;
                            m_Manager.PrimeProbeDisconnected += m_Manager_Probe_Disconnected;
                        }
                    }
                }
                return m_Manager;
            }
        }

        /// <summary>
        /// Handles the Probe_Connected event of the m_Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PrimeProbeConnectionEventArgs"/> instance containing the event data.</param>
        static void  m_Manager_Probe_Connected(object sender, PrimeProbeConnectionEventArgs e)
        {     
           Mediator.PostMessage<PrimeProbeConnectionEventArgs>(MessageKeys.PrimeProbeConnected, e); 
           // Keeps exactly one disconnect handler attached, however many times a probe connects.
           m_Manager.PrimeProbeDisconnected -= m_Manager_Probe_Disconnected;
           m_Manager.PrimeProbeDisconnected += m_Manager_Probe_Disconnected;
        }
        /// <summary>
        /// Handles the Probe_Disconnected event of the m_Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PrimeProbeConnectionEventArgs"/> instance containing the event data.</param>
        static void m_Manager_Probe_Disconnected(object sender, PrimeProbeConnectionEventArgs e)
        {
            Mediator.PostMessage<PrimeProbeConnectionEventArgs>(MessageKeys.PrimeProbeDisconnected, e);
        }
        /// <summary>
        /// Handles the Connected event of the m_Manager.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="XapDevice.ConnectionArgs"/> instance containing the event data.</param>
        static void m_Manager_Connected(object sender, XapDevice.ConnectionArgs e)
        {
            Mediator.PostMessage<XapDevice.ConnectionArgs>(MessageKeys.LoggerConnected, e);
        }

        /// <summary>
        /// Static field initialized before the Manager getter can run, so the lock object is never
        /// null.
        /// </summary>
        static object padlock = new object();
    }
}
