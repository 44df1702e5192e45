/*
 * Holds a boost time and keeps it in step across view models through the mediator. Each assignment
 * to BoostTime posts BoostTimeChanged, and the message sink copies back in any value that differs.
 * The other properties carry the boost limit, whether analog boost is on, whether to show the
 * boost message, and the name of the channel restricting the boost time.
 */
using System;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using Xap.Foundation;
using Xap.Application.Pages.Programming;
namespace Xap.Application.ViewModels
{
    public class BoostTimeViewModel : ViewModel
    {
        #region Private variables
        private ushort m_BoostTime;
        /// <summary>
        /// The limit starts at 20000 and analog boost starts enabled.
        /// </summary>
        private ushort m_MaxBoostTime = 20000;
        private bool m_EnableAnalogBoost = true;
        private bool m_ShowBoostTimeMessage;
        private string m_ChannelRestrictingBoostTime;
        #endregion

        #region Public Properties
        public string ChannelRestrictingBoostTime
        {
            get { return m_ChannelRestrictingBoostTime; }
            set { m_ChannelRestrictingBoostTime = value; OnPropertyChanged(() => this.ChannelRestrictingBoostTime); }
        }

        public bool ShowBoostTimeMessage
        {
            get { return m_ShowBoostTimeMessage; }
            set { m_ShowBoostTimeMessage = value; OnPropertyChanged(() => this.ShowBoostTimeMessage); }
        }

        public ushort MaxBoostTime
        {
            get { return m_MaxBoostTime; }
            set { m_MaxBoostTime = value; OnPropertyChanged(() => this.MaxBoostTime); }
        }


        public bool EnableAnalogBoost { get { return m_EnableAnalogBoost; } set { m_EnableAnalogBoost = value; OnPropertyChanged(() => this.EnableAnalogBoost); } }

        public ushort BoostTime { get { return m_BoostTime; }
            set
            {
                m_BoostTime = value;
                OnPropertyChanged(() => this.BoostTime);
                // The value is widened to int for the message, so every ushort fits.
                Mediator.PostMessage(ProgrammingMessageKeys.BoostTimeChanged, new BoostTimeChangedEventArgs() { NewBoostTime = (int)value });
            }
        }
        #endregion
        [MediatorMessageSink(ProgrammingMessageKeys.BoostTimeChanged)]
        public void BoostTimeChanged(BoostTimeChangedEventArgs args)
        {
            // The comparison stops an echo: assigning the value posts the message again, and a
            // sink that already holds the value does nothing, so the exchange ends.
            // Convert.ToUInt16 throws OverflowException for any value below 0 or above 65535.
            if (BoostTime != Convert.ToUInt16(args.NewBoostTime))
                BoostTime = Convert.ToUInt16(args.NewBoostTime);
        }
    }

}
