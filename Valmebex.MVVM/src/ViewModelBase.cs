namespace Valmebex.MVVM
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;

    /// <summary>
    /// Base of every view model: a display name, property change notification and disposal.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private string m_DisplayName;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name shown for this view model.
        /// </summary>
        public virtual string DisplayName
        {
            get { return this.m_DisplayName; }
            set
            {
                this.m_DisplayName = value;
                this.OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Raises PropertyChanged on the calling thread.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the member named by the expression, e.g. () => this.Name.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            this.OnPropertyChanged(this.GetMemberNameFromExpression(property));
        }

        /// <summary>
        /// The name of the property, field or captured variable the expression reads.
        /// </summary>
        protected string GetMemberNameFromExpression<T>(Expression<Func<T>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }

        public void Dispose()
        {
            this.OnDispose();
        }

        /// <summary>
        /// Frees what the view model holds; called by Dispose.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
    }
}
