/*
 * Keeps one byte field and two sensor indexes in step. Setting either index repacks the byte with
 * B in the high nibble and A in the low nibble. Parsing decimal text splits the byte back into the
 * two nibbles. Both paths raise change notices for both indexes.
 */
using Valmebex.Data;

namespace Xap.Foundation.Commands.Fields
{
		/// <summary>
		/// A byte field.
		/// </summary>
		public class FieldSensorIndex : Field<byte>
		{
				private int m_SensorIndexA;
				private int m_SensorIndexB;

				public int  SensorIndexA
				{
						get
						{
								return m_SensorIndexA;
						}
						set
						{
								m_SensorIndexA = value;							
								SetValue();
						}
				}

				public int  SensorIndexB
				{
						get
						{
								return m_SensorIndexB;
						}
						set
						{
								m_SensorIndexB = value;							
								SetValue();
						}
				}

				private void SetValue()
				{
						// Example: A=3, B=2 gives 2<<4|3 = 35. A B of 16 shifts to 256, which
						// makes Convert.ToByte throw.
						Value = System.Convert.ToByte((byte) m_SensorIndexB << 4 | (byte) m_SensorIndexA);
						
						NotifyPropertyChanged("SensorIndexA");
						NotifyPropertyChanged("SensorIndexB");
				}

				#region Overridden Methods

				/// <summary>
				/// Raised when a command or response message is parsed.
				/// </summary>
				/// <param name="strField">The STR field.</param>
				protected override bool OnParse(string strField)
				{
						bool success = true;

						try
						{
								// Any failure, such as non-numeric text or a number above 255,
								// lands in the catch and returns false before Value or the indexes
								// change.
								var bval = System.Convert.ToByte(strField, 10);
                
								SetEnumValues(bval);

								Value = bval;
						}
						catch
						{
								success = false;
						}

						return success;
				}

				private void SetEnumValues(byte bvalue)
				{                
						// 240 masks the high nibble and 15 the low one, so 35 gives B=2 and A=3.
						m_SensorIndexB = (bvalue & 240) >> 4;
						m_SensorIndexA = (bvalue & 15);

						NotifyPropertyChanged("SensorIndexA");
						NotifyPropertyChanged("SensorIndexB");
				}

				protected override string OnToString()
				{
						string val = string.Empty;					
						
						val = Value.ToString();

						return val;
				}

				protected override bool OnHasChanges()
				{
						return Value != OriginalValue;
				}

				#endregion
		}
}
