using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Xap.Foundation.Commands.Fields;
/// <summary>
/// A command field.
/// </summary>
public abstract class FieldBase : INotifyPropertyChanged, IXmlSerializable
{
	/// <summary>
	/// Occurs when the Value property changes but has not yet changed.
	/// </summary>
	public event ValueChangingDelegate ValueChanging;
	public delegate void ValueChangingDelegate(
		object sender, ValueChangingEventsArgs<object> e);

	/// <summary>
	/// Occurs when the value changed.
	/// </summary>
	public event ValueChangedDelegate ValueChanged;
	public delegate void ValueChangedDelegate(
		object sender, ValueChangedEventsArgs<object> e);

	/// <summary>
	/// Occurs when a property value changes.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged;

	// Backup/restore values
	private Stack<object> m_BackupValues = new Stack<object>();

	// Setting value lock
	private object setValueLock = new object();

	// Value
	private object originalvalue;
	private object currentValue;

	// Lock
	private FieldLockStatus m_LockStatus = FieldLockStatus.Unlocked;

	// Validation
	private FieldValidationCallback m_ValidationCallback;

	// Lock
	private bool m_IsParsing = false;
	private object m_LockObject = null;
	private bool m_BreakOnChange;
	/// <summary>
	/// Gets or sets a value indicating whether or not IsChanged is determined by OnHasChanged
	/// or this parameter.
	/// </summary>
	/// <remarks>If set to true, the IsChanged will return true. If set to false, the IsChanged
	/// will return false. If null, the method OnHasChanged will be called.</remarks>
	public bool? ForceChangedState
	{
		get;
		set;
	}

	/// <summary>
	/// Gets or sets the original value.
	/// </summary>
	public object OriginalValue
	{
		get
		{
			return originalvalue;
		}

		set
		{
			originalvalue = value;
			NotifyPropertyChanged(nameof(OriginalValue));
		}
	}

	/// <summary>
	/// Gets a value indicating whether or not the data has changed.
	/// </summary>
	public bool IsChanged
	{
		get
		{
			// When ForceChangedState is set, it wins over the subclass's own change check.
			return ForceChangedState ?? OnHasChanges();

		}
	}

	/// <summary>
	/// Gets or sets the priority.
	/// </summary>
	public FieldPriority Priority
	{
		get;
		set;
	}

	/// <summary>
	/// Gets or sets the value for this field.
	/// </summary>
	public object Value
	{
		get
		{
			return currentValue;
		}

		set
		{
			SetValue(value, false);
		}
	}

	/// <summary>
	/// Gets a value indicating whether or not the value is valid.
	/// </summary>
	public bool IsValid
	{
		get;
		private set;
	}

	/// <summary>
	/// Initialize a new instance of this class.
	/// </summary>
	public FieldBase()
	{
	}

	/// <summary>
	/// Initialize a new instance of the class.
	/// </summary>
	/// <param name="validationCallback">The method used to validate the value in this field.</param>
	public FieldBase(FieldValidationCallback validationCallback) : this()
	{
		this.m_ValidationCallback = validationCallback;
	}

	/// <summary>
	/// Changes the locked state of this data.
	/// </summary>
	/// <param name="status">The new lock status.</param>
	/// <param name="key">The key used to lock this data.</param>
	/// <returns>True, if the lock was allowed; otherwise false.</returns>
	private bool ChangeLock(object key, FieldLockStatus status)
	{
		// Only an unlocked field or the key that locked it may change the lock. Keys are compared
		// by reference, so an equal but distinct object is refused.
		if (this.m_LockObject == null || key == this.m_LockObject)
		{
			switch (status)
			{
				// Unlocking releases ownership. Any other status records the key as the owner.
				case FieldLockStatus.Unlocked:
					this.m_LockObject = null;
					break;
				default:
					this.m_LockObject = key;
					break;
			}

			this.m_LockStatus = status;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Accepts any changes to this field by setting the OriginalValue to the current value.
	/// </summary>
	public void AcceptChanges()
	{
		// Only OriginalValue raises PropertyChanged here. Value itself is unchanged.
		OriginalValue = currentValue;
		OnAcceptChanges();
	}

	/// <summary>
	/// Returns a value indicating the current value or original value.
	/// </summary>
	/// <param name="getOriginalValue">If true, the original value will be returned; otherwise the current value willb be returned.</param>
	/// <returns></returns>
	public object GetValue(bool getOriginalValue)
	{
		return getOriginalValue ? OriginalValue : Value;
	}

	/// <summary>
	/// Called when changes are accepted.
	/// </summary>
	protected virtual void OnAcceptChanges()
	{
	}

	/// <summary>
	/// Called when changes are rejected.
	/// </summary>
	protected virtual void OnRejectChanges()
	{
	}

	/// <summary>
	/// Rejects any uncommited changes to this field.
	/// </summary>
	public void RejectChanges()
	{
		// This writes the field directly, bypassing the lock, the changing and changed events,
		// validation and PropertyChanged.
		currentValue = originalvalue;
		OnRejectChanges();
	}

	/// <summary>
	/// Returns the field as a string.
	/// </summary>
	/// <remarks>Use this method to get the field as a string.</remarks>
	/// <returns></returns>
	public override string ToString()
	{
		return ToString(false);
	}

	/// <summary>
	/// Returns the field as a string.
	/// </summary>
	/// <remarks>Use this method if you wish to get the data as a string.</remarks>
	/// <param name="changesOnly">If true, only data that has been set will be returned; otherwise all values will be returned based upon the priority property.</param>
	/// <returns></returns>
	public string ToString(bool changesOnly)
	{
		// When changesOnly is true and nothing changed, the result is an empty string rather than
		// the formatted value.
		if (IsChanged || !changesOnly)
		{
			return OnToString();
		}

		return string.Empty;
	}

	/// <summary>
	/// Determines whether or not any data has changed.
	/// </summary>
	/// <returns>Returns true if the field data has changed in any way; otherwise false.</returns>
	protected abstract bool OnHasChanges();

	/// <summary>
	/// Returns the data as a string.
	/// </summary>
	/// <returns></returns>
	protected abstract string OnToString();

	/// <summary>
	/// Parses the data in this field.
	/// </summary>
	/// <param name="strField">The string field to be parsed.</param>
	public bool Parse(string strField)
	{
		bool retValue = false;
		// While this flag is set, sets made from OnParse pass a ParseOnly lock and are reported to
		// handlers as parsing.
		m_IsParsing = true;
		retValue = OnParse(strField);
		m_IsParsing = false;

		return retValue;
	}

	/// <summary>
	/// Pushes the current data onto the Backup stack.
	/// </summary>
	/// <returns></returns>
	public virtual object PushBackup()
	{
		// The stack is separate from Value. Pushing copies the current value and popping never
		// restores it to the field.
		m_BackupValues.Push(Value);
		return m_BackupValues.Peek();
	}

	/// <summary>
	/// Removes the youngest item from the Backup stack and returns it.
	/// </summary>
	/// <returns></returns>
	public virtual object PopBackup()
	{
		if (m_BackupValues.Count > 0)
		{
			return m_BackupValues.Pop();
		}

		// An empty stack and a pushed null both return null. Use TryPopBackup to tell them apart.
		return null;
	}

	/// <summary>
	/// Attempts to remove the youngest item from the Backup stack and returns it.
	/// </summary>
	/// <param name="result">The item removed.</param>
	/// <returns>True, if the first is removed; otherwise false.</returns>
	public virtual bool TryPopBackup(out object result)
	{
		result = null;
		if (m_BackupValues.Count > 0)
		{
			result = PopBackup();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Called when the value is parsing.
	/// </summary>
	/// <param name="strField">The string to be parsed and placed into the field.</param>
	/// <returns>True, if the parse was successful; otherwise false.</returns>
	protected abstract bool OnParse(string strField);

	/// <summary>
	/// Called when the value has changed.
	/// </summary>
	/// <param name="newValue">The new value.</param>
	/// <param name="oldValue">The old value.</param>
	/// <param name="isParsing">If true, the value was set by parsing.</param>
	protected abstract void OnValueChanged(object newValue, object oldValue, bool isParsing);

	/// <summary>
	/// Called when the value is about to be changed.
	/// </summary>
	/// <remarks>Return false to disallow the change.</remarks>
	/// <param name="newValue">The new value.</param>
	/// <param name="oldValue">The old value.</param>
	/// <param name="isParsing">If true, the value was set by parsing.</param>
	protected abstract bool OnValueChanging(object newValue, object oldValue, bool isParsing);

	/// <summary>
	/// Sets the value.
	/// </summary>
	/// <param name="newValue">The new value.</param>
	/// <param name="ignoreEventCancellation">If true, the value is set even if the change was disallowed.</param>
	private void SetValue(object newValue, bool ignoreEventCancellation)
	{
		// The old value is kept before the store so that the changing and changed handlers receive
		// it.
		object temp = this.currentValue;

		bool valueChanged = false;
		// A change is detected only when exactly one side is null or newValue.Equals reports a
		// difference. Setting an equal value raises no events and leaves IsValid as it was.
		if (this.Value != null && newValue != null)
		{
			if (!newValue.Equals(this.Value))
			{
				valueChanged = true;

			}
		}
		else
		{
			if ((this.Value == null) != (newValue == null))
			{
				valueChanged = true;
			}
		}

		if (valueChanged)
		{
			bool allowChange = true;
			// ParseOnly accepts a new value only from code running inside Parse. Frozen refuses
			// every change. Unlocked passes straight to the changing handlers.
			switch (m_LockStatus)
			{
				case FieldLockStatus.ParseOnly:
					allowChange = m_IsParsing;
					break;

				case FieldLockStatus.Frozen:
					allowChange = false;
					break;
			}

			if (allowChange)
			{
				allowChange = ValueChangingInternal(newValue, temp, m_IsParsing);
			}

			// ignoreEventCancellation overrides a lock refusal as well as a handler refusal,
			// because both feed allowChange. The Value setter always passes false.
			if (allowChange || ignoreEventCancellation)
			{
				lock (setValueLock)
				{
					currentValue = newValue;
				}
				ValueChangedInternal(newValue, temp);
				NotifyPropertyChanged(nameof(Value));
			}

			// Validation runs only when the value differs. IsValid stays false until the first
			// such set.
			if (m_ValidationCallback != null)
			{
				IsValid = m_ValidationCallback(
					this, new FieldValidationArgs(newValue));
			}

			// This is raised only while IsChanged is true, so listeners are not told when the
			// field returns to unchanged.
			if (this.IsChanged)
			{
				NotifyPropertyChanged(nameof(IsChanged));
			}
		}
	}

	/// <summary>
	/// Called when the value has changed.
	/// </summary>
	/// <param name="newValue">The new value.</param>
	/// <param name="oldValue">The old value.</param>
	private void ValueChangedInternal(object newValue, object oldValue)
	{
		if (ValueChanged != null)
		{
			ValueChanged(this, new ValueChangedEventsArgs<object>
				(this, oldValue, newValue, m_IsParsing));
		}

		OnValueChanged(newValue, oldValue, m_IsParsing);
	}

	/// <summary>
	/// Called when the value is about to be changed.
	/// </summary>
	/// <remarks>Cancel change by setting e.AllowChange to false.</remarks>
	/// <param name="newValue">The new value.</param>
	/// <param name="oldValue">The old value.</param>
	/// <param name="isParsing">If true, the value was set by parsing.</param>
	private bool ValueChangingInternal(object newValue, object oldValue, bool isParsing)
	{
		// The override is consulted first, but ValueChanging is still raised when it refuses. In
		// that case AllowChange from the handlers is ignored.
		bool retValue = OnValueChanging(newValue, oldValue, isParsing);

		ValueChangingEventsArgs<object> e = new
			ValueChangingEventsArgs<object>(this, oldValue, newValue, isParsing);
		if (ValueChanging != null)
		{
			ValueChanging(this, e);
		}

		if (retValue)
		{
			return e.AllowChange;
		}

		return false;
	}

	/// <summary>
	/// Notifies those listening of a property change.
	/// </summary>
	/// <param name="propertyName">The property name whose value has changed.</param>
	protected void NotifyPropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// IXmlSerializable expects null here.
	/// </summary>
	public XmlSchema GetSchema() { return null; }

	public void ReadXml(XmlReader reader)
	{
		// This consumes the whole element, including its end tag, and feeds the text to Parse. The
		// ParseOnly lock therefore accepts it.
		string val = reader.ReadElementContentAsString();
		Parse(val);
	}

	public void WriteXml(XmlWriter writer)
	{
		// The text is written without escaping, so OnToString must produce valid XML content.
		writer.WriteRaw(ToString(false));
	}
}
