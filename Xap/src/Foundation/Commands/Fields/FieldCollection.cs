/*
 * A list of command fields that reports membership and value changes through events. Each field
 * that enters the list is subscribed to, so its ValueChanged is relayed as the collection's
 * FieldValueChanged, and each field that leaves is unsubscribed. The collection does this by
 * handling its own FieldAdded and FieldRemoved events, which the constructor wires up. Add skips a
 * field already present, while Insert and the indexer accept one but raise FieldAdded only when
 * the field was not already in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xap.Foundation.Commands.Fields
{
	public class FieldsChangedEventArgs : EventArgs
	{
		public FieldBase NewField { get; private set; }
		public FieldBase OldField { get; private set; }

		public FieldsChangedEventArgs(FieldBase newField, FieldBase oldField)
		{
			NewField = newField;
			OldField = oldField;
		}
	}

	public class FieldValueChangedEventArgs : EventArgs
	{
		public FieldBase ChangedField { get; private set; }
		public object NewValue { get; private set; }
		public object OldValue { get; private set; }

		public FieldValueChangedEventArgs(FieldBase changedField, object newValue, object oldValue)
		{
			ChangedField = changedField;
			NewValue = newValue;
			OldValue = oldValue;
		}
	}

	/// <summary>
	/// A Special ParseableObject "array" to encapsulate multiple ParseableObjects in Commands where the number of Objects depends on the data (i.e. Annalog/Digital Channels, PreTriggers)
	/// </summary>
	public class FieldCollection : IList<FieldBase>
	{
		public event EventHandler<FieldsChangedEventArgs> FieldAdded;
		public event EventHandler<FieldsChangedEventArgs> FieldRemoved;
		public event EventHandler<FieldValueChangedEventArgs> FieldValueChanged;

		List<FieldBase> m_Fields = new List<FieldBase>();

		public FieldCollection()
		{
			this.FieldAdded += FieldCollection_FieldAdded;
			this.FieldRemoved += FieldCollection_FieldRemoved;
		}

		public FieldBase Find(Predicate<FieldBase> match)
		{
			return m_Fields.Find(match);
		}

		public void ForEach(Action<FieldBase> action)
		{
			m_Fields.ForEach(action);
		}

		#region IList<IAttribute> Members

		public void Add(FieldBase item)
		{
			// Membership is tested with List.Contains, so a field equal to one already held is
			// skipped without an event.
			if (!m_Fields.Contains(item))
			{
				m_Fields.Add(item);
				if (this.FieldAdded != null)
					FieldAdded(this, new FieldsChangedEventArgs(item, null));
			}
		}

		public void Clear()
		{
			// The loop runs over a copy because Remove changes m_Fields. Removing fields one by
			// one raises FieldRemoved for each, so each is unsubscribed; an empty list does
			// nothing.
			foreach (var v in m_Fields.ToList())
			{
				Remove(v);
			}
		}

		public bool Contains(FieldBase item)
		{
			return m_Fields.Contains(item);
		}

		public void CopyTo(FieldBase[] array, int arrayIndex)
		{
			m_Fields.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return m_Fields.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(FieldBase item)
		{
			// A field not in the list raises no event, and only its first occurrence is removed.
			if (m_Fields.Contains(item))
			{
				m_Fields.Remove(item);
				if (this.FieldRemoved != null)
					FieldRemoved(this, new FieldsChangedEventArgs(null, item));
			}
			return true;
		}

		#endregion

		#region IEnumerable<IAttribute> Members

		public IEnumerator<FieldBase> GetEnumerator()
		{
			return m_Fields.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_Fields.GetEnumerator();
		}

		#endregion

		#region IList<IAttribute> Members

		public int IndexOf(FieldBase item)
		{
			return m_Fields.IndexOf(item);
		}

		public void Insert(int index, FieldBase item)
		{
			// Presence is checked before inserting. Unlike Add, a field already present is
			// inserted again, but it raises no second FieldAdded, so its handler is attached once.
			bool isNew = !m_Fields.Contains(item);
			m_Fields.Insert(index, item);
			if (isNew && this.FieldAdded != null) FieldAdded(this, new FieldsChangedEventArgs(item, null));
		}

		public void RemoveAt(int index)
		{
			// An index at or past Count is ignored. Removal goes through Remove so the field is
			// unsubscribed.
			if (m_Fields.Count > index)
				Remove(m_Fields[index]);
		}

		public FieldBase this[int index]
		{
			get
			{
				return m_Fields[index];
			}
			set
			{
				// The setter replaces in place; events are raised only when a field leaves or
				// enters the collection, so each field stays subscribed at most once.
				FieldBase old = m_Fields[index];
				bool isNew = !m_Fields.Contains(value);
				m_Fields[index] = value;
				// The old field is tested after the swap, so if it is also held at another index
				// it stays subscribed and raises nothing. Setting a slot to the field already
				// there raises no events.
				if (!m_Fields.Contains(old) && this.FieldRemoved != null) FieldRemoved(this, new FieldsChangedEventArgs(null, old));
				if (isNew && this.FieldAdded != null) FieldAdded(this, new FieldsChangedEventArgs(value, null));
			}

		}

		#endregion

		private void FieldCollection_FieldRemoved(object sender, FieldsChangedEventArgs e)
		{
			e.OldField.ValueChanged -= Field_ValueChanged;
		}

		private void FieldCollection_FieldAdded(object sender, FieldsChangedEventArgs e)
		{
			e.NewField.ValueChanged += Field_ValueChanged;
		}

		/// <summary>
		/// Relays a field's change with the collection as sender, taking the field and both values
		/// from the field's own event.
		/// </summary>
		private void Field_ValueChanged(object sender, ValueChangedEventsArgs<object> e)
		{
			if (this.FieldValueChanged != null)
			{
				FieldValueChanged(this, new FieldValueChangedEventArgs(e.Field, e.NewValue, e.OldValue));
			}
		}
	}
}
