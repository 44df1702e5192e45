/*
 * Mirrors a FieldBase as display strings: current value, original value, a changed flag and the
 * field's ToString(false) text. The constructor subscribes to the field's PropertyChanged and
 * copies everything once. Each later notification from the field re-copies all of them. OnDispose
 * removes the subscription, since the field's event holds a reference to this view model.
 */
using System;
using Xap.Foundation.Commands.Fields;
using Valmebex.MVVM;

namespace Xap.Application.ViewModels
{
    public class FieldViewModel : ViewModelBase, IDisposable
    {
        FieldBase m_SourceField;

        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        bool m_BreakOnChange;
        string m_Value = String.Empty;
        bool m_HasChanged;
        string m_CommandOutput = string.Empty;
        string m_OriginalValue = String.Empty;

        public bool HasChanged
        {
            get { return m_HasChanged; }
            set
            {
                m_HasChanged = value;
                OnPropertyChanged("HasChanged");
            }
        }

        public string OriginalValue
        {
            get { return m_OriginalValue; }
            set
            {
                m_OriginalValue = value;

                OnPropertyChanged("OriginalValue");
            }
        }

        public bool BreakOnChange
        {
            get { return m_BreakOnChange; }
            set
            {
                m_BreakOnChange = value;
                OnPropertyChanged("BreakOnChange");
            }
        }

        public FieldBase SourceField
        {
            get { return m_SourceField; }
            private set
            {
                m_SourceField = value;
                OnPropertyChanged("SourceField");
            }
        }

        public string CommandOutput
        {
            get { return m_CommandOutput; }
            set
            {
                m_CommandOutput = value;
                OnPropertyChanged("CommandOutput");
            }
        }

        public string Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                OnPropertyChanged("Value");
            }
        }

        int m_Index;
        public int Index
        {
            get { return m_Index; }
            set
            {
                m_Index = value;
                OnPropertyChanged("Index");
            }
        }

        /// <summary>
        /// Hides the base member with new and passes straight through to it.
        /// </summary>
        new public string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
            set
            {
                base.DisplayName = value;
            }
        }

        /// <summary>
        /// sourceField must be non-null: HookEvents subscribes to it before PopulateValues checks
        /// for null. The field is set directly, so no SourceField notification is raised.
        /// </summary>
        public FieldViewModel(FieldBase sourceField)
        {
            m_SourceField = sourceField;

            HookEvents();
            PopulateValues();
        }

        private void PopulateValues()
        {
            if (m_SourceField != null)
            {
                 // Null values show as the literal text "NULL" rather than an empty string.
                 if(m_SourceField.Value != null)    
                      Value = m_SourceField.Value.ToString();
                 else Value = "NULL";

                    if (m_SourceField.OriginalValue != null)
                        OriginalValue = m_SourceField.OriginalValue.ToString();
                    else OriginalValue = "NULL";

                HasChanged = m_SourceField.IsChanged;

                // The false argument is passed to the field's own ToString overload; its output is
                // shown unchanged.
                CommandOutput = m_SourceField.ToString(false);
            }
        }

        private void HookEvents()
        {
            m_SourceField.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(m_SourceField_PropertyChanged);
        }

        private void UnhookEvents()
        {
            // Removing a freshly built delegate works because delegates compare equal by target
            // and method.
            m_SourceField.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(m_SourceField_PropertyChanged);
        }

        protected override void OnDispose()
        {
            UnhookEvents();
            base.OnDispose();
        }

        /// <summary>
        /// Any property name triggers a full refresh of every copied value.
        /// </summary>
        void m_SourceField_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PopulateValues();
        }
    }
}
