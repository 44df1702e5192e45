/*
 * Numbered "TOT" command holding two totaliser channels, A and B. Each channel has a current
 * value, a fractional part and a calibration value, and the command ends with a volume unit field
 * for each channel.
 */
using System;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
	public class Totaliser : NumberedCommand
	{
		public FieldLong CurrentValueA { get { return Fields[0] as FieldLong; } }
		public FieldFloat FractionalA { get { return Fields[1] as FieldFloat; } }
		public FieldFloat TCALA { get { return Fields[2] as FieldFloat; } }

		public FieldLong CurrentValueB { get { return Fields[3] as FieldLong; } }
		public FieldFloat FractionalB { get { return Fields[4] as FieldFloat; } }
		public FieldFloat TCALB { get { return Fields[5] as FieldFloat; } }

		public FieldTotaliserUnit VolumeUnitsA { get { return Fields[6] as FieldTotaliserUnit; } }
		public FieldTotaliserUnit VolumeUnitsB { get { return Fields[7] as FieldTotaliserUnit; } }

		public Totaliser(int intNumber)
			: base("TOT", intNumber)
		{
			Fields.Add(new FieldLong(0));
			Fields.Add(new FieldFloat(0));
			Fields.Add(new FieldFloat(0));

			Fields.Add(new FieldLong(0));
			Fields.Add(new FieldFloat(0));
			Fields.Add(new FieldFloat(0));

			Fields.Add(new FieldTotaliserUnit(0));
			Fields.Add(new FieldTotaliserUnit(0));
		}

        /// <summary>
        /// Rounds to the fourth decimal by adding 0.5 and truncating, then keeps four significant
        /// digits through "G4". For example, 1.23456 becomes 12345.6, then 12346.1, is truncated to
        /// 12346 and gives 1.2346, which "G4" turns into 1.235.
        /// </summary>
        public static double RoundTCAL(double convertedCal)
        {
            convertedCal *= 10000;
            convertedCal += 0.5;
            uint tempUint = (uint)convertedCal;
            double new_TCAL = Math.Round(Convert.ToDouble(tempUint) / 10000.0, 4);
            var tempString = new_TCAL.ToString("G4");
            return double.Parse(tempString);
        }
	}
}
