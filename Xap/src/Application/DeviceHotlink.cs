/*
 * Gives one connected device, either a XapDevice or a PrimeProbeDevice, an entry with a display
 * name and a command that clears navigation history and opens that device's view page. Each
 * constructor subscribes to the device's Disconnected event, and either handler calls Close. Close
 * detaches both handlers before base.Close runs. Pages are built on first use of the command and
 * reused afterwards, so repeated navigation keeps one page per hotlink.
 */
using System;
using System.Threading;
using Nav = Xap.Application.Nav;

using Xap.Foundation;
using Xap.Foundation.Commands;
using Xap.Foundation.Communications;
using Xap.Application.Pages;

using Valmebex.MVVM;
using Valmebex.Utilities;
using Valmebex.Data;

namespace Xap.Application
{
    public class DeviceHotlink : Hotlink
    {
        #region Constants
        const string TAG = "DeviceHotlink";
        #endregion

        #region Members
        /// <summary>
        /// Created lazily by the command's ?? assignment, so the first execution builds the page
        /// and later executions navigate back to the same instance.
        /// </summary>
        ViewDevicePage m_DevicePage = null;
        ViewPrimeProbePage m_PrimeProbePage = null;

        XapDevice m_Device = null;
        PrimeProbeDevice m_PrimeProbeDevice = null;

        bool m_CloseOnDisconnect = true;
        #endregion

        #region Public Properties
        public PrimeProbeDevice PrimeProbeDevice
        {
            get
            {
                return m_PrimeProbeDevice;
            }
        }

        public bool CloseOnDisconnect
        {
            get
            {
                return m_CloseOnDisconnect;
            }
            set
            {
                m_CloseOnDisconnect = value;
                OnPropertyChanged(() => CloseOnDisconnect);
            }
        }
        #endregion

        #region Construction

        public DeviceHotlink(SynchronizationContext context, XapDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(GetMemberNameFromExpression(() => device));
            }

            m_Device = device;
            // Subscribed before the name query, so a disconnection raised during the query already
            // reaches Close.
            m_Device.Disconnected += new EventHandler(device_Disconnected);

            try
            {
                Name name = new Name();
                m_Device.QueryCommand(name);
                // A blank site name falls back to the serial number. Serial 1234 with logger type
                // T gives "1234 T", while site name "Tank" gives "Tank T".
                DisplayName = string.Format("{0} {1}", (string.IsNullOrEmpty(name.SiteName.Value) ? device.LoggerInformation.SerialNumber.Value.ToString() : name.SiteName.Value), device.LoggerInformation.LoggerType.Value);
            }
            catch (XapCommandException ex)
            {
                // On a failed query the error is only logged and DisplayName stays unset, but
                // Command is still created below.
                Log.Error(TAG, "Error creating device hotlink", ex);
            }

            Command = new RelayCommand(p =>
            {
                Nav.Service.ClearHistory();
                Nav.Service.NavigateTo(m_DevicePage ?? (m_DevicePage = new ViewDevicePage(context, m_Device)), true);
            });

            if (m_DevicePage != null)
            {
                m_DevicePage.Disconnected = false;
            }
        }

        public DeviceHotlink(SynchronizationContext context, PrimeProbeDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(GetMemberNameFromExpression(() => device));
            }

            m_PrimeProbeDevice = device;
            m_PrimeProbeDevice.Disconnected += new EventHandler(m_PrimeProbeDevice_Disconnected);

            // The logger is woken before its serial number is read.
            m_PrimeProbeDevice.WakeUpLogger();
            string serialFromLogger = m_PrimeProbeDevice.GetSerialNumberFromLogger();
            m_PrimeProbeDevice.SerialNumber = serialFromLogger;

            // An empty serial leaves DisplayName and Command unset and starts no connection-check
            // timer, though the Disconnected handler stays attached.
            if (serialFromLogger != "")
            {
                Log.Message(TAG, "Successfully, established a connection with PrimeProbe2 " + serialFromLogger);
                DisplayName = string.Format("{0} {1}", serialFromLogger, "PrimeProbe 2");

                Command = new RelayCommand(p =>
                {
                    Nav.Service.ClearHistory();
                    Nav.Service.NavigateTo(m_PrimeProbePage ?? (m_PrimeProbePage = new ViewPrimeProbePage(context, m_PrimeProbeDevice)), true);
                });

                m_PrimeProbeDevice.CheckDeviceConnectedTimerTrigger();
            }
        }

        /// <summary>
        /// Handle PrimeProbe device disconnection
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void m_PrimeProbeDevice_Disconnected(object sender, System.EventArgs e)
        {
            Close();
        }
        #endregion

        #region XapDevice Disconnection

        void device_Disconnected(object sender, System.EventArgs e)
        {
            Close();
        }

        public override void Close()
        {
            if (m_Device != null)
            {
                // Removing a newly created delegate works because delegate equality compares
                // target and method, so this detaches the handler added in the constructor.
                m_Device.Disconnected -= new EventHandler(device_Disconnected);
            }

            if (m_PrimeProbeDevice != null)
            {
                m_PrimeProbeDevice.Disconnected -= new EventHandler(m_PrimeProbeDevice_Disconnected);
            }

            // The handlers are detached first, so later Disconnected events from either device no
            // longer call Close on this hotlink.
            base.Close();
        }
        #endregion

    }
}
