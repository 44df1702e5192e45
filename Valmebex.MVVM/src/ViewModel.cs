namespace Valmebex.MVVM
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using Valmebex.MVVM.Messaging;

    /// <summary>
    /// A view model that can be closed, shows a busy state and keeps validation errors per
    /// property. Its [MediatorMessageSink] methods are registered with the Mediator when it is
    /// created and dropped when it is closed or disposed.
    /// </summary>
    public class ViewModel : ViewModelBase, IDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> m_Errors = new Dictionary<string, List<string>>();
        private ICommand m_CloseCommand;
        private bool m_IsBusy;
        private string m_BusyComment;

        public ViewModel()
        {
            this.m_CloseCommand = new RelayCommand(p => this.Close());
            Mediator.Register(this);
        }

        /// <summary>
        /// Raised by Close.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Closes the view model by default.
        /// </summary>
        public ICommand CloseCommand
        {
            get { return this.m_CloseCommand; }
            set
            {
                this.m_CloseCommand = value;
                this.OnPropertyChanged("CloseCommand");
            }
        }

        public bool IsBusy
        {
            get { return this.m_IsBusy; }
            set
            {
                this.m_IsBusy = value;
                this.OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// What the view model is busy with.
        /// </summary>
        public string BusyComment
        {
            get { return this.m_BusyComment; }
            set
            {
                this.m_BusyComment = value;
                this.OnPropertyChanged("BusyComment");
            }
        }

        /// <summary>
        /// True while no property has an error.
        /// </summary>
        public bool ValidationOK
        {
            get { return this.m_Errors.Count == 0; }
        }

        /// <summary>
        /// Stops the message sinks and raises Closed.
        /// </summary>
        public virtual void Close()
        {
            Mediator.Unregister(this);
            var handler = this.Closed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Records an error for a property; the same message is kept once.
        /// </summary>
        protected void AddError(string propertyName, string message)
        {
            List<string> errors;
            if (!this.m_Errors.TryGetValue(propertyName, out errors))
                this.m_Errors[propertyName] = errors = new List<string>();

            if (!errors.Contains(message))
                errors.Add(message);
        }

        protected void RemovePropertyErrors(string propertyName)
        {
            this.m_Errors.Remove(propertyName);
        }

        protected override void OnDispose()
        {
            Mediator.Unregister(this);
            base.OnDispose();
        }

        string IDataErrorInfo.Error
        {
            get { return this.ValidationOK ? null : string.Join(Environment.NewLine, this.m_Errors.Values.SelectMany(e => e)); }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                List<string> errors;
                return this.m_Errors.TryGetValue(columnName, out errors) ? string.Join(Environment.NewLine, errors) : null;
            }
        }
    }
}
