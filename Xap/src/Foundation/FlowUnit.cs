/*
 * Translates flow units between the local Units enum and Valmebex.Data.UnitsEnum in both
 * directions, using switch statements. Only some units have a counterpart: cubic feet at all four
 * time bases, litres per hour, minute and second, cubic metres per hour and second, US gallons at
 * all four time bases, and US megagallons per day. Any other unit becomes Units.none in one
 * direction and the default UnitsEnum value in the other. A round trip therefore keeps only the
 * listed units.
 */
using Valmebex.Data;

namespace Xap.Foundation
{
    /// <summary>
    /// Maps between local flow units and the shared Valmebex unit codes.
    /// </summary>
    public class FlowUnit
    {
        /// <summary>
        /// The members take their numeric values from declaration order, so inserting a member
        /// shifts the values of every member after it.
        /// </summary>
        public enum Units
        {
            //M = million
            //metric                        
            MLperday, MLperhour, MLperminute, MLpersecond, cm3perday, cm3perhour, cm3perminute, cm3persecond, lperday, lperhour, lperminute, lpersecond,
                                                            dm3perday, dm3perhour, dm3perminute, dm3persecond, dalperday, dalperhour, dalperminute, dalpersecond,
                                                            hlperday, hlperhour, hlperminute, hlpersecond, m3perday, m3perhour, m3perminute, m3persecond,
            //imperial
            usgalperday, usgalperhour, usgalperminute, usgalpersecond, usmegagalperday,
            feet3perday, feet3perhour, feet3perminute, feet3persecond,
            //for none/unknown
            none
        }

        /// <summary>
        /// Starts at none and is overwritten only by a matching case, so any UnitsEnum member
        /// without a case returns none instead of throwing.
        /// </summary>
        public static FlowUnit.Units ConvertToFlowUnits(Valmebex.Data.UnitsEnum unit)
        {
            FlowUnit.Units flow_unit = FlowUnit.Units.none;
            switch (unit)
            {
                case Valmebex.Data.UnitsEnum.ft3_per_day:
                    flow_unit = FlowUnit.Units.feet3perday;
                    break;
                case Valmebex.Data.UnitsEnum.ft3_per_hour:
                    flow_unit = FlowUnit.Units.feet3perhour;
                    break;
                case Valmebex.Data.UnitsEnum.ft3_per_minute:
                    flow_unit = FlowUnit.Units.feet3perminute;
                    break;
                case Valmebex.Data.UnitsEnum.ft3_per_second:
                    flow_unit = FlowUnit.Units.feet3persecond;
                    break;
                // No case handles litres per day, so this direction never returns Units.lperday.
                case Valmebex.Data.UnitsEnum.L_per_hour:
                    flow_unit = FlowUnit.Units.lperhour;
                    break;
                case Valmebex.Data.UnitsEnum.L_per_minute:
                    flow_unit = FlowUnit.Units.lperminute;
                    break;
                case Valmebex.Data.UnitsEnum.L_per_second:
                    flow_unit = FlowUnit.Units.lpersecond;
                    break;
                // Only cubic metres per hour and per second map here, so m3perday and m3perminute
                // are never returned.
                case Valmebex.Data.UnitsEnum.m3_per_hour:
                    flow_unit = FlowUnit.Units.m3perhour;
                    break;
                case Valmebex.Data.UnitsEnum.m3_per_second:
                    flow_unit = FlowUnit.Units.m3persecond;
                    break;
                case Valmebex.Data.UnitsEnum.USG_per_day:
                    flow_unit = FlowUnit.Units.usgalperday;
                    break;
                case Valmebex.Data.UnitsEnum.USG_per_hour:
                    flow_unit = FlowUnit.Units.usgalperhour;
                    break;
                case Valmebex.Data.UnitsEnum.USG_per_minute:
                    flow_unit = FlowUnit.Units.usgalperminute;
                    break;
                case Valmebex.Data.UnitsEnum.USG_per_second:
                    flow_unit = FlowUnit.Units.usgalpersecond;
                    break;
                case Valmebex.Data.UnitsEnum.USMG_per_day:
                    flow_unit = FlowUnit.Units.usmegagalperday;
                    break;

            }

            return flow_unit;
        }

        /// <summary>
        /// new UnitsEnum() is the enum's zero value. It is returned for every unmatched input,
        /// including none and all the ML, cm3, dm3, dal and hl units. Callers cannot tell this
        /// fallback from whatever member has the value zero.
        /// </summary>
        public static UnitsEnum ConvertToUnitsEnum(Units flow_unit)
        {
            UnitsEnum unit = new UnitsEnum();
            switch (flow_unit)
            {
                case FlowUnit.Units.feet3perday:
                    unit = Valmebex.Data.UnitsEnum.ft3_per_day;
                    break;
                case FlowUnit.Units.feet3perhour:
                    unit = Valmebex.Data.UnitsEnum.ft3_per_hour;
                    break;
                case FlowUnit.Units.feet3perminute:
                    unit = Valmebex.Data.UnitsEnum.ft3_per_minute;
                    break;
                case FlowUnit.Units.feet3persecond:
                    unit = Valmebex.Data.UnitsEnum.ft3_per_second;
                    break;
                // lperday has no case, so it falls back to the default value even though lperhour,
                // lperminute and lpersecond map.
                case FlowUnit.Units.lperhour:
                    unit = Valmebex.Data.UnitsEnum.L_per_hour;
                    break;
                case FlowUnit.Units.lperminute:
                    unit = Valmebex.Data.UnitsEnum.L_per_minute;
                    break;
                case FlowUnit.Units.lpersecond:
                    unit = Valmebex.Data.UnitsEnum.L_per_second;
                    break;

                // m3perday and m3perminute have no case and also fall back to the default value.
                case FlowUnit.Units.m3perhour:
                    unit = Valmebex.Data.UnitsEnum.m3_per_hour;
                    break;
                case FlowUnit.Units.m3persecond:
                    unit = Valmebex.Data.UnitsEnum.m3_per_second;
                    break;

                case FlowUnit.Units.usgalperday:
                    unit = Valmebex.Data.UnitsEnum.USG_per_day;
                    break;
                case FlowUnit.Units.usgalperhour:
                    unit = Valmebex.Data.UnitsEnum.USG_per_hour;
                    break;
                case FlowUnit.Units.usgalperminute:
                    unit = Valmebex.Data.UnitsEnum.USG_per_minute;
                    break;
                case FlowUnit.Units.usgalpersecond:
                    unit = Valmebex.Data.UnitsEnum.USG_per_second;
                    break;

                // This is the only megagallon unit; it maps to and from USMG_per_day.
                case FlowUnit.Units.usmegagalperday:
                    unit = Valmebex.Data.UnitsEnum.USMG_per_day;
                    break;
            }



            // Unmatched inputs return the zero value set when unit was created, not an error.
            return unit;
        }
    }
}
