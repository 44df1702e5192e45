/*
 * Describes the calibration units a pulse count can be expressed in. Each instance pairs a data
 * unit and a per-pulse unit with a data type and a logging rate. It builds its display label from
 * a localized format string when it is constructed. The private constructor means the class
 * creates every instance itself, through LitresPerPulse and AvaliableUnits. Convert and Inverse
 * pass a value through optional delegates.
 */
using System;
using Valmebex.Data;

namespace Xap.Foundation
{
		public class CalibrationUnit
		{
				private Func<decimal, decimal> m_Conversion;

				private Func<decimal, decimal> m_Inversion;

				public string DisplayName { get; private set; }

				public UnitsEnum DataUnit { get; private set; }

				public DataTypeEnum DataType { get; private set; }

				public RateLoggingEnum RateOfLogging { get; private set; }

				public UnitsEnum PerPulseUnits { get; private set; }

				#region - Statics -

				public static CalibrationUnit LitresPerPulse = new CalibrationUnit(
                UnitsEnum.Litre,
                UnitsEnum.Litre,
                DataTypeEnum.SignedInt,
                RateLoggingEnum.UnitsPerSecond
                );
        
        /// <summary>
        /// Static initializers run in textual order, so LitresPerPulse must stay declared above
        /// this array or its slot here would hold null.
        /// </summary>
        public static CalibrationUnit[] AvaliableUnits = new CalibrationUnit[]
        {
          LitresPerPulse,                  
          new CalibrationUnit(
                UnitsEnum.Pulse, 
                UnitsEnum.Pulse, 
                DataTypeEnum.UnsignedInt, 
                RateLoggingEnum.Cumulative
                ),
          new CalibrationUnit(
                UnitsEnum.Kilolitre, 
                UnitsEnum.Kilolitre, 
                DataTypeEnum.UnsignedInt, 
                RateLoggingEnum.Cumulative
                )
        };
        #endregion

        #region - Constructors -

        private CalibrationUnit(UnitsEnum dataUnit, UnitsEnum perPulseUnit, DataTypeEnum dataType, RateLoggingEnum rateOfLogging,
		    Func<decimal, decimal> conversion = null,
		    Func<decimal, decimal> inversion = null)
		{
				DataUnit = dataUnit;
				DataType = dataType;
				RateOfLogging = rateOfLogging;
				PerPulseUnits = perPulseUnit;

				// The label follows the per-pulse unit, not the data unit.
				DisplayName = String.Format(Language.sCalibrationUnit_PerPulseLabel,
						                        new Unit(perPulseUnit).Description);
		}

        #endregion

        /// <summary>
        /// With no conversion delegate the value comes back unchanged, so 5 stays 5; Inverse
        /// behaves the same with its own delegate.
        /// </summary>
        public decimal Convert(decimal value)
        {
           if(m_Conversion != null)
           {
               return m_Conversion(value);
           }

           return value;
        }

        public decimal Inverse(decimal value)
        {
            if (m_Inversion != null)
            {
               return m_Inversion(value);
            }
            
            return value;
        }
        
		}
}
