/*
 * Holds a read-only SIGRES reply made of a date field, a time field and any number of signal
 * readings. OnParse lets the base class parse the command first. It then rebuilds the FieldSignal
 * list from every value after the first two. Percentage averages the readings on demand, and the
 * message methods map that average to a good, OK or bad resource string.
 */
using System.Collections.Generic;

using Xap.Foundation.Commands.Fields;
using Xap.Properties;

namespace Xap.Foundation.Commands
{
    class SignalStrengthResults : XapCommand
    {
        private List<FieldSignal> signalresults = new List<FieldSignal>();

        public List<FieldSignal> SignalResults
        {
            get { return signalresults; }
        }

        public FieldDateTime StartDate
        {
            get { return (FieldDateTime)Fields[0]; }
        }

        public FieldDateTime StartTime
        {
            get { return (FieldDateTime)Fields[1]; }
        }

        public float Percentage
        {
            get
            {
                return CalculatePercentage();
            }
        }

        public SignalStrengthResults( string  strSendPrefix, string strReceivePrefix):base("SIGRES", strSendPrefix,strReceivePrefix)
        {
 	           // Fields 0 and 1 are the date and time that StartDate and StartTime read by index,
 	           // so they must be added in this order.
 	           IsReadOnly =true;

            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.Date));
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.LongTime));

            
        }

        protected override bool OnParse(string strCommand)
        {
            if (base.OnParse(strCommand))
            {

                string strSignalValues= RemovePrefix(strCommand);
                string[] strDataValues = this.SplitFields(strSignalValues);
                // Cleared before refilling, so parsing again replaces the old readings instead of
                // appending to them.
                signalresults.Clear();

                // Indices 0 and 1 hold the date and time values, so the readings start at index 2.
                for (int i = 2; i < strDataValues.Length; i++)
                {
                    signalresults.Add(new FieldSignal(strDataValues[i]));

                }

                return true;

            }

            return false;
        }

        private float CalculatePercentage()
        {
            float ret = 0;

            foreach (FieldSignal field in signalresults)
            {
                if (field.IsRegistered)
                {
                    ret += field.SignalValue;
                }
            }
            // A zero sum returns early, which also covers an empty list and avoids dividing 0 by
            // 0, which would give NaN.
            if (ret == 0)
            {
                return ret;
            }
            else
            {
                // The sum uses only registered readings, but the divisor counts every reading, so
                // unregistered ones pull the result down. For example, registered 30 and 20 plus
                // one unregistered reading give 50 / 3 ≈ 16.7.
                return ret / signalresults.Count;
            }
        }

        public static string GetSignalStrengthMessage(float a_intSignalStrengthPercentage)
        {
            // A value above 25 is good and 21 to 25 inclusive is OK; anything lower is bad, so
            // 16.7 yields String_BadSignal.
            if (a_intSignalStrengthPercentage > 25)
            {
                return Xap.Properties.Resources.String_GoodSignal;
            }
            if (a_intSignalStrengthPercentage >= 21)
            {
                return Xap.Properties.Resources.String_OKSignal;
            }

            return Xap.Properties.Resources.String_BadSignal;
        }

        public string GetSignalStrengthMessage()
        {
            return GetSignalStrengthMessage(this.Percentage);
        }
    }
}
