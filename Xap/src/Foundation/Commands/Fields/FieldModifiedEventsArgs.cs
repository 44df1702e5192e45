/*
 * Event argument types for field validation and value changes. The changing variant adds
 * AllowChange, which starts true and which handlers may set.
 */
using System;

namespace Xap.Foundation.Commands.Fields
{
	public class FieldValidationArgs
	{
		public object NewValue { get; private set; }

		public FieldValidationArgs(object newValue)
		{
			NewValue = newValue;
		}
	}

	public class ValueChangedEventsArgs<T> : EventArgs
	{
		public T OldValue { get; private set; }
		public T NewValue { get; private set; }
		public FieldBase Field { get; private set; }
		public bool IsParsing { get; private set; }

		public ValueChangedEventsArgs(FieldBase sender, object oldValue, object newValue, bool isParsing)
		{
			IsParsing = isParsing;
			var type = typeof(T);

			// Null is cast to T only when T is a reference type or Nullable<T>, because unboxing
			// null to any other value type would throw. In that case the property is left at its
			// default; for example, T = int with a null value gives 0.
			var valueTypeException = !type.IsValueType;
			if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
				valueTypeException = true;

			if (oldValue != null || valueTypeException)
				this.OldValue = (T)oldValue;
			if (newValue != null || valueTypeException)
				this.NewValue = (T)newValue;
			this.Field = sender;
		}
	}

	public class ValueChangingEventsArgs<T> : ValueChangedEventsArgs<T>
	{
		public ValueChangingEventsArgs(FieldBase sender, object oldValue, object newValue, bool isParsing) : base(sender, oldValue, newValue, isParsing)
		{
			AllowChange = true;
		}
		public bool AllowChange { get; set; }
	}
}
