using System;
using System.Xml.Serialization;
using Xap.Foundation.Commands.Fields;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace Xap.Foundation.Commands
{
    /// <summary>
    /// Base class for commands that need to control their state
    /// </summary>
    public abstract class BaseCommand : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Event fired when a call to Command.Parse() has successfully completed
        /// </summary>
        public event EventHandler<CommandParsedEventArgs> Parsed;

        /// <summary>
        /// Event fired when any field has changed
        /// </summary>
        public event EventHandler HasChangesChanged;

        /// <summary>
        /// Fields that are part of this command
        /// </summary>
        [XmlIgnore]
        public FieldCollection Fields
        {
            get { return m_Fields; }
            set { m_Fields = value; }
        }

        private object parseLock = new object();

        /// <summary>
        /// Returns if any field has changed
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return HasChanged();
            }
        }

        protected virtual bool HasChanged()
        {
            // Stops at the first changed field; an empty collection reports no changes.
            foreach (FieldBase field in Fields)
            {
                if (field.IsChanged)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the fields of one BaseCommand to another
        /// </summary>
        /// <param name="sourceCommand"></param>
        public void CopyFrom(BaseCommand sourceCommand)
        {
            // Fields are paired by position, not by name. A field is copied only when the source
            // field at the same index has the same runtime type, and the value travels as text
            // through ToString(false) and Parse.
            for (var i = 0; i < Fields.Count; i++)
            {
                if (Fields[i].GetType() == sourceCommand.Fields[i].GetType())
                {
                    Fields[i].Parse(sourceCommand.Fields[i].ToString(false));
                }
            }
        }

        /// <summary>
        /// Accept changes in self and all child fields
        /// </summary>
        public void AcceptChanges()
        {
            foreach (FieldBase field in Fields)
            {
                // HasChangesChanged fires only for fields whose changed state actually flipped, so
                // it may fire once per field; HasChanges is notified afterwards in every case.
                var hadChanges = field.IsChanged;
                field.AcceptChanges();
                if (field.IsChanged != hadChanges)
                    FireHasChangesEvent();
            }

            OnPropertyChanged("HasChanges");
        }

        /// <summary>
        /// Rejects changes in self and all child fields
        /// </summary>
        public void RejectChanges()
        {
            Fields.ForEach(field => { field.RejectChanges(); });
        }

        /// <summary>
        /// Tries to parse the command specified without throwing an exception
        /// Check the bool return value to see if the command was succesfull
        /// </summary>
        public bool TryParse(string strCommand, bool acceptChanges = true)
        {
            try
            {
                // Only XapCommandException becomes false; any other exception propagates to the
                // caller.
                Parse(strCommand, acceptChanges);
                return true;
            }
            catch (XapCommandException)
            {
                return false;
            }
        }

        private FieldCollection m_Fields = new FieldCollection();

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseCommand()
        {
            // Field initializers run before this body, so the collection exists here. Hooking add
            // and remove keeps each field's ValueChanged wired to HasChangesChanged.
            Fields.FieldAdded += m_Fields_FieldAdded;
            Fields.FieldRemoved += m_Fields_FieldRemoved;
        }

        /// <summary>
        /// Parse the command. The parsing itself is implemented in the child class
        /// </summary>
        /// <returns></returns>
        public void Parse(string strCommand, bool acceptChanges = true)
        {
            bool success;
            lock (parseLock)
            {
                IsParsing = true;

                try
                {
                    success = OnParse(strCommand);
                }
                catch
                {
                    RejectChanges();
                    IsParsing = false;
                    throw;
                }
                // A failed parse rolls back whatever OnParse wrote into the fields and raises no
                // Parsed event.
                if (!success)
                {
                    RejectChanges();
                }
                else
                {
                    // With acceptChanges false the parsed values stay marked as changed, so
                    // HasChanges reports them.
                    if (acceptChanges)
                        AcceptChanges();

                    // Parsed is raised while parseLock is still held, so another thread calling
                    // Parse on this command waits until every handler has returned.
                    if (Parsed != null)
                        Parsed(this, new CommandParsedEventArgs());
                }

                IsParsing = false;
            }
        }

        private bool m_IsParsing = false;
        protected bool IsParsing
        {
            get
            {
                return m_IsParsing;
            }
            private set
            {
                m_IsParsing = value;
                NotifyPropertyChanged("IsParsing");
            }
        }

        /// <summary>
        /// Return false to have all field edits rejected; return true to let Parse accept them
        /// (when asked) and raise Parsed.
        /// </summary>
        protected abstract bool OnParse(string strCommand);

        protected void FireHasChangesEvent()
        {
            if (HasChangesChanged != null)
                HasChangesChanged(this, EventArgs.Empty);
        }

        private void Field_ValueChanged(object sender, ValueChangedEventsArgs<object> e)
        {
            FireHasChangesEvent();
        }

        void m_Fields_FieldRemoved(object sender, FieldsChangedEventArgs e)
        {
            e.OldField.ValueChanged -= Field_ValueChanged;
        }

        void m_Fields_FieldAdded(object sender, FieldsChangedEventArgs e)
        {
            e.NewField.ValueChanged += Field_ValueChanged;
        }

        #region INotifyPropertyChanged Members

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Event that notifies this command has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event handler that fires when we need to set OnPropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, args);
            }
        }

        #endregion
    }
}
