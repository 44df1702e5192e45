/*
 * Pairs an analogue sensor type with the electrical readings at the bottom and top of its range,
 * and gives it a localized description. The description is looked up by the sensor type's enum
 * name and falls back to an upper-cased placeholder such as "<VOLTAGE0TO5>".
 */
using System;
using System.Text;
using Valmebex.Data;
using Valmebex.Utilities;
using Unit=Valmebex.Data.Unit;

namespace Xap.Foundation
{
    public class AnalogueSensorTypeClass
    {
        public string Description
        {
            get { return GetDescription(); }
        }

        /// <summary>
        /// Electrical reading of the lowest value (uv, mA)
        /// </summary>
        public decimal Electrical0 { get; set; }

        /// <summary>
        /// Electrical reading of the highest value (uv, mA)
        /// </summary>
        public decimal Electrical1 { get; set; }

        public AnalogueSensorTypes SensorType { get; set; }

        public AnalogueSensorTypeClass(decimal e0, decimal e1, AnalogueSensorTypes sensorType)
        {
            Electrical0 = e0;
            Electrical1 = e1;
            SensorType = sensorType;
        }

        public string GetDescription()
        {
            return GetDescription(System.Globalization.CultureInfo.CurrentUICulture);
        }

        public string GetDescription(System.Globalization.CultureInfo culture)
        {
            string result = Language.ResourceManager.GetString(String.Format("AnalogueSensorTypes_{0}", SensorType.ToString()), culture);

            if (String.IsNullOrEmpty(result))
                return "<" + SensorType.ToString().ToUpper() + ">";

            // Only Voltage0To5 treats the resource text as a format string and fills its
            // placeholder with Electrical0; other types return the text unchanged.
            if (SensorType == AnalogueSensorTypes.Voltage0To5)
                return String.Format(result, Electrical0);

            return result;
        }


        #region Overriden
        public override string ToString()
        {
            return Description;
        }
        #endregion
    }
}
