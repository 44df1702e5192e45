namespace Xap.Foundation.Commands.Fields
{
	/// <summary>
	/// Packs a logging rate into the low two bits of a byte and a volume-logging flag into bit
	/// 0x04.
	/// </summary>
	public class FieldRateLoggingEnum : FieldUInt8
	{	

		
		public RateLoggingEnum RateOfLogging
		{
			get
			{
				return (RateLoggingEnum)(this.Value & 0x03);
			}

			set
			{
				// Passing in the current flag keeps it when only the rate changes; both setters
				// rebuild the whole byte, so any bits above 0x07 are dropped. Example: a rate
				// whose numeric value is 2, with volume logging allowed, stores 0x06.
				SetValue(AllowVolumeLogging, value);
			}
		}

		public bool AllowVolumeLogging
		{
			get
			{
				return ((this.Value & 0x04) == 0x04);
			}
			set
			{
				SetValue(value, RateOfLogging);
			}
		}

		public FieldRateLoggingEnum()
		{
		}

		public FieldRateLoggingEnum(RateLoggingEnum defaultValue, bool allowVolumeLogging)
		{
			SetValue(allowVolumeLogging, defaultValue);
		}

		private void SetValue(bool allowVolumeLogging, RateLoggingEnum loggingRate)
		{
			byte b = (byte)(allowVolumeLogging ? 0x04 : 0x00);
			b |= (byte)loggingRate;
			this.Value = b;
		}
	}
}
