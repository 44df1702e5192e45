using System.Threading;
using Valmebex.Data;
using Valmebex.MVVM;
using Xap.Application.Pages;
using Xap.Foundation;

namespace Xap.Application.ViewModels
{
    /// <summary>
    /// One logger row of the read-many and program-many pages: the logger, the action run on it,
    /// its progress and state, and the data read from it.
    /// </summary>
    public class BatchDeviceViewModel : ViewModel
    {
        private XapDevice m_Device;
        private CommandViewModel m_Command;
        private LoggerProcessState m_State;
        private bool m_IsCancellable;
        private bool m_Cancelled;
        private bool m_IsIndeterminate;
        private double m_ProgressPercentage;
        private string m_Description;
        private DView m_CurrentDataView;
        private SynchronizationContext m_Context;

        /// <summary>
        /// The logger; a reconnected logger replaces the earlier object.
        /// </summary>
        public XapDevice Device
        {
            get { return m_Device; }
            set
            {
                m_Device = value;
                DisplayName = value.LoggerInformation.SerialNumber.Value.ToString();
                OnPropertyChanged(() => Device);
            }
        }

        /// <summary>
        /// The action the row offers (read back or program).
        /// </summary>
        public CommandViewModel Command
        {
            get { return m_Command; }
            private set { m_Command = value; OnPropertyChanged(() => Command); }
        }

        public LoggerProcessState State
        {
            get { return m_State; }
            set { m_State = value; OnPropertyChanged(() => State); }
        }

        /// <summary>
        /// True while the running action may be cancelled.
        /// </summary>
        public bool IsCancellable
        {
            get { return m_IsCancellable; }
            set { m_IsCancellable = value; OnPropertyChanged(() => IsCancellable); }
        }

        /// <summary>
        /// Set by CancelCommand; the running action polls it and stops.
        /// </summary>
        public bool Cancelled
        {
            get { return m_Cancelled; }
            set { m_Cancelled = value; OnPropertyChanged(() => Cancelled); }
        }

        public RelayCommand CancelCommand { get; private set; }

        public bool IsIndeterminate
        {
            get { return m_IsIndeterminate; }
            set { m_IsIndeterminate = value; OnPropertyChanged(() => IsIndeterminate); }
        }

        /// <summary>
        /// Progress as a fraction, 0 to 1.
        /// </summary>
        public double ProgressPercentage
        {
            get { return m_ProgressPercentage; }
            set { m_ProgressPercentage = value; OnPropertyChanged(() => ProgressPercentage); }
        }

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; OnPropertyChanged(() => Description); }
        }

        /// <summary>
        /// The data view of the readings last read from the logger; ViewDataCommand opens it.
        /// </summary>
        public DView CurrentDataView
        {
            get { return m_CurrentDataView; }
            set { m_CurrentDataView = value; OnPropertyChanged(() => CurrentDataView); }
        }

        public RelayCommand ViewDataCommand { get; private set; }

        public BatchDeviceViewModel(XapDevice device, CommandViewModel command, SynchronizationContext context)
        {
            m_Context = context;
            Device = device;
            Command = command;
            CancelCommand = new RelayCommand(p => Cancelled = true, p => IsCancellable);
            ViewDataCommand = new RelayCommand(p => Nav.Service.NavigateTo(new DataViewPage(m_Context, CurrentDataView), true),
                p => CurrentDataView != null);
        }
    }
}
