/*
 * Wraps one analogue channel's capability flags, read from and written as a single character. From
 * those flags it works out whether the channel offers voltage, current or millivolt input, is
 * internal, is available, or supports more than one input kind. Setting a value raises change
 * notifications for most of these derived properties so bound views refresh.
 */
using System;

namespace Xap.Foundation.Commands.Fields
{
    public class FieldAnalogChannelDescriptor : Field<AnalogueChannelCapability>
    {
		#region Constructors

		public FieldAnalogChannelDescriptor()
			: base()
		{
            // A new descriptor starts as InternalPressure and accepts that as its original value,
            // so it reports no change until altered.
            this.Value = AnalogueChannelCapability.InternalPressure;
			this.AcceptChanges();
		}

		#endregion	
	
		#region Properties

        public bool IsGeneric
        {
            get
            {
                // Counts current, millivolt and voltage; the result is true only when at least two
                // are present, so one or none gives false.
                int num = 0;
                if (HasCurrent)
                {
                    num++;
                }
                if (HasMilliVolt)
                {
                    num++;
                }
                if (HasVoltage)
                {
                    num++;
                }
                return (num <= 1) ? false : true;
            }
        }

		public bool HasVoltage
		{
			get
			{
                return (Convert.ToBoolean((uint)(Value & AnalogueChannelCapability.Voltage)) && !(Value == AnalogueChannelCapability.None));
			}
		}

        public bool HasCurrent
        {
            get
            {
                return (Convert.ToBoolean((uint)(Value & AnalogueChannelCapability.Current)) && !(Value == AnalogueChannelCapability.None));
            }
        }

        public bool HasMilliVolt
        {
            get
            {
                // The InternalPressure bit on its own also counts as millivolt, so an internal
                // channel reports millivolt input; && binds tighter than ||, so the None check
                // applies only to the InternalPressure test.
                return (Convert.ToBoolean((uint)(Value & AnalogueChannelCapability.MilliVolt)) ||
                    Convert.ToBoolean((uint)(Value & AnalogueChannelCapability.InternalPressure)) && !(Value == AnalogueChannelCapability.None));
            }
        }

        public bool IsInternal
        {
            get
            {
                return (Convert.ToBoolean((uint)(Value & AnalogueChannelCapability.InternalPressure)));
            }
        }

        public bool IsAvaliable
        {
            get
            {
                return !(Value == AnalogueChannelCapability.None);
            }
        }

		#endregion		
	
		#region Methods Override

        protected override bool OnParse(string strField)
        {
			bool blnParseSuccessful = true;

			try
			{
				// "P" in either case becomes "80", the decimal text of 0x50, which Enum.Parse
				// below reads as a numeric enum value.
				if (strField.ToUpper() == "P")
				{
					strField = 0x50.ToString(); // 0x50 is Hex for 'P'
				}

				// "0" maps directly to None; other text goes through Enum.Parse, which accepts
				// member names or numbers, and a failure returns false with Value unchanged.
				if (strField == "0")
				{
					this.Value = AnalogueChannelCapability.None;
				}
				else
				{
					AnalogueChannelCapability analogueTypes = (AnalogueChannelCapability)Enum.Parse(typeof(AnalogueChannelCapability), strField);
					this.Value = analogueTypes;
				}
			}
			catch
			{
				blnParseSuccessful = false;
			}
            return blnParseSuccessful;
        }

        protected override string OnToString()
        {
            string strField = string.Empty;

            // InternalPressure is written back as "P", matching the parse above; every other value
            // is written as its decimal number.
            if (this.Value == AnalogueChannelCapability.InternalPressure)
            {
                return "P";
            }

            strField = ((int)this.Value).ToString();
            return strField;
        }

        protected override bool OnHasChanges()
        {
            return !(Value == OriginalValue);
        }

        protected override void OnValueChanged(object oldValue, object newValue, bool isParsing)
        {
            base.OnValueChanged(oldValue, newValue, isParsing);

            NotifyPropertyChanged("IsGeneric");
            NotifyPropertyChanged("HasVoltage");
            NotifyPropertyChanged("HasCurrent");
            NotifyPropertyChanged("HasMilliVolt");
            NotifyPropertyChanged("IsInternal");
        }
        #endregion		
    }
}
