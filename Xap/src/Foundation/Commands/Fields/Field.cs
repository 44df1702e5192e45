using System;

namespace Xap.Foundation.Commands.Fields
{
    /// <summary>
    /// A command or response field.
    /// </summary>
    public abstract class Field<T> : FieldBase
	{
		#region Create Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="Field"/> class.
		/// </summary>
		public Field()
		{
		    
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class.
        /// </summary>
        public Field(FieldValidationCallback validationCallback) : base(validationCallback)
		{

		}

		#endregion

		#region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance has changed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has changed; otherwise, <c>false</c>.
        /// </value>
        public bool HasChanged { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value of type T.
        /// </value>
		public T Value
		{
			get
			{
			    // A value type such as int has no null, so an unset base value reads as default(T)
			    // rather than throwing on the cast below.
			    if (!IsTypeNullable() && base.Value == null)
			    {
			        return default(T);
			    }
                
                // Throws InvalidCastException if the base holds a value of another type.
                return (T)base.Value;
			}

			set
			{
				base.Value = value;

				// For value types Value is never null here, so the Equals branch runs; the null
				// branch only serves reference and Nullable types.
				if (Value == null)
				{
					HasChanged = OriginalValue != null;
				}
				else
				{
					// Equals is called on the new value, so a type with its own Equals decides
					// what counts as a change.
					HasChanged = !Value.Equals(OriginalValue);
				}
			}
		}

		/// <summary>
		/// Gets the original value.
		/// </summary>
		/// <value>
		/// The original value of type T.
		/// </value>
		public T OriginalValue
		{
			get
			{
                // Same guard as Value: an unset original for a value type reads as default(T).
                if (!IsTypeNullable() && base.OriginalValue == null)
                {
                    return default(T);
                }

                return (T)base.OriginalValue;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// An event that is raised when the <see cref="Field&lt;T&gt;.Value"/>  changing.
		/// </summary>
		public event ValueChangingDelegate ValueChanging;

		/// <summary>
		/// An event that is raised after the value changes.
		/// </summary>
		public event ValueChangedDelegate ValueChanged;

		#endregion

        #region - Private Methods -

        /// <summary>
        /// Treats Nullable&lt;T&gt; and any class or interface as able to hold null; enums,
        /// primitives and other structs cannot.
        /// </summary>
        private bool IsTypeNullable()
	    {
	        var t = typeof(T);
	        
	        if (t.IsGenericType
	            && t.GetGenericTypeDefinition() == typeof(Nullable<>))
	        {
	            return true;
	        }

	        if (t.IsEnum)
	        {
	            return false;
	        }

	        if (t.IsPrimitive)
	        {
	            return false;
	        }

	        if (t.IsValueType)
	        {
	            return false;
	        }

	        return true;
	    }
        #endregion

        #region - Overridden Methods -
        /// <summary>
        /// Raised when <see cref="FieldBase.HasChanged"/> is invoked.
        /// </summary>
        protected override bool OnHasChanges()
		{
            // Exactly one side null means changed; both null means unchanged, handled next.
            if ((Value == null) ^ (OriginalValue == null))
            {
                return true;
            }

			if (Value == null)
			{
				return false;
			}

			return !Value.Equals(OriginalValue);
		}

        /// <summary>
        /// Raised after the <see cref="Field&lt;T&gt;.Value"/> has changed.
        /// </summary>
        protected override void OnValueChanged(object newValue, object oldValue, bool isParsing)
		{
			// Built before the null check so the same arguments shape is used whether or not
			// anyone listens.
			var e = new ValueChangedEventsArgs<T>(this, oldValue, newValue, isParsing);

			if (ValueChanged != null)
			{
				ValueChanged(this, e);
			}
		}

        /// <summary>
        /// Raised when the <see cref="Field&lt;T&gt;.Value"/> /><br/> is <b>about to</b> change.<br/>
        /// </summary>
        protected override bool OnValueChanging(object newValue, object oldValue, bool isParsing)
		{
            var e = new ValueChangingEventsArgs<T>(this, oldValue, newValue, isParsing);

            if (ValueChanging != null)
            {
                ValueChanging(this, e);
            }

            // Subscribers may clear AllowChange to veto the new value; with no subscribers the
            // default in the event args decides.
            return e.AllowChange;
		}

        #endregion

        #region - Public Methods -

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="getOriginalValue">if set to <c>true</c> [get original value].</param>
        /// <returns></returns>
        public T GetValue(bool getOriginalValue)
        {
            return getOriginalValue ? OriginalValue : Value;
        }

        /// <summary>
        /// Restores the last value.
        /// </summary>
        /// <returns></returns>
        public new T PopBackup()
        {
            return (T)base.PopBackup();
        }

        /// <summary>
        /// Backups this instance.
        /// </summary>
        /// <returns></returns>
        public new T PushBackup()
        {
            return (T)base.PushBackup();
        }
        
        /// <summary>
        /// Tries the restore last value.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public new bool TryPopBackup(out T result)
        {
            object oResult;

            var success = base.TryPopBackup(out oResult);

            // On failure oResult may be null, which reads as default(T) for every type.
            result = oResult == null ? default(T) : (T)oResult;

            return success;
        }
	    #endregion

        #region Delegates

        public delegate void ValueChangingDelegate(object sender, ValueChangingEventsArgs<T> e);

        public delegate void ValueChangedDelegate(object sender, ValueChangedEventsArgs<T> e);
        #endregion
    }
}
