using System;
using System.Linq;
using Valmebex.MVVM;
using System.Linq.Expressions;
using Xap.Foundation;
using Valmebex.MVVM.Messaging;
using Xap.Properties;

namespace Xap.Application.Pages 
{
    /// <summary>
    /// A base class from which all device pages inherit.
    /// This class was created for the purpose of only allowing navigation away from the devicepage
    /// while the logger is connected.
    /// </summary>
    public abstract class BaseDevicePage : Page
    {
        public XapDevice Device
        {
            get;
            // Set only by the constructor, so it is never null after construction.
            private set;
        }

        /// <summary>
        /// Determines if the device has been disconnected.
        /// </summary>
        private Boolean m_disconnected;

        // -----------------------------------------------
        //                      Constructors
        // -----------------------------------------------
        public BaseDevicePage(XapDevice device)
        {
            if (device == null)
            {
                // Rejected up front because PreNavigate and the navigation handlers use Device
                // without null checks.
                throw new ArgumentNullException(this.GetMemberNameFromExpression(() => device));
            }

            this.Device = device;
        }

        /// <summary>
        /// Overriden from base class to delegate navigation decision to derived classes
        /// Cancel navigation if logger not connected for all derived classes that don't override
        /// this method
        /// </summary>
        /// <returns>true to allow navigation</returns>
        /// <inheritdoc/>
        public override bool PreNavigate()
        {
            // Reflects the live connection state at the moment navigation is attempted.
            return this.Device.Connected;
        }

        /// <summary>
        /// Overriden from base class to Attach to events of the source device
        /// </summary>
        public override void OnNavigateTo()
        {
            // Subscribed on navigate-to and removed on navigate-away. These must stay paired, or
            // the handler fires after leaving the page or runs twice per disconnect.
            Device.Disconnected += Device_Disconnected;
            base.OnNavigateTo();
        }

        /// <summary>
        /// Overriden from base class to detach from events of the source device
        /// </summary>
        public override void OnNavigateAway()
        {
            Device.Disconnected -= Device_Disconnected;
            base.OnNavigateAway();
        }

        public Boolean Disconnected
        {
            set
            {
                m_disconnected = value;
                OnPropertyChanged(() => this.Disconnected);
            }
            get
            {
                return m_disconnected;
            }
        }

        private void Device_Disconnected(object sender, System.EventArgs e)
        {
            Toast toast = new Toast(Toast.LONG);
            toast.DisplayName = Resources.sToast_DeviceDisconnected;
            Mediator.PostMessage<Toast>(MessageKeys.ShowToast, toast);
            // Set before Close, so anything watching Disconnected sees true before the page
            // closes.
            this.Disconnected = true;
            this.Close();
        }
    }
}
