/*
 * Converts numeric readings between units of measure and supplies unit names, abbreviations and
 * parsing. The static constructor builds a fixed table of UnitGroups, each tying one data type to
 * a base unit and to UnitPair entries that hold delegates converting to and from that base. A
 * conversion picks the first group in the table holding both units and goes from source to base to
 * target. Readings equal to LoggingFunction.NO_VALUE pass through unchanged. Unit itself wraps a
 * UnitsEnum, is equal, hashed and ordered by it, and converts implicitly to and from it; its text
 * comes from the Language resources and the UnitDetails attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Reflection;
using Valmebex.Utilities;

namespace Valmebex.Data
{
    /// <summary>
    /// Adds an abbreviation attribute to an enumerator value.
    /// Used to show the short text version of the enumerator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    sealed class UnitDetails : Attribute
    {
        private readonly string m_Abbreviation;             // Unit Abbreviation

        public UnitDetails(string abbreviation)
        {
            m_Abbreviation = abbreviation;
        }

        /// <summary>
        /// Read by Unit.GetAbbreviation through AttributeHelper; AllowMultiple is false, so an enum
        /// field carries at most one.
        /// </summary>
        public string Abbreviation { get { return m_Abbreviation; } }
    }

    /// <summary>
    /// Allows units to be grouped so that they can be converted between.
    /// e.g. Litres per second to Litres per minute
    /// Metres to Centimetres
    /// </summary>
    internal class UnitGroup
    {
        /// <summary>
        /// Unit that every conversion in the group passes through; it is stored with factor 1 so it
        /// converts like any member.
        /// </summary>
        public UnitsEnum BaseUnit { get; private set; }

        public DataTypeEnum DataType { get; private set; }


        /// <summary>
        /// Keyed by unit, one UnitPair each; always holds the base unit.
        /// </summary>
        public Dictionary<UnitsEnum, UnitPair> Units { get; private set; }

        /// <summary>
        /// The base unit goes in first, so a base unit repeated in the list, or any unit listed
        /// twice, keeps its first entry and the later ones are skipped.
        /// </summary>
        internal UnitGroup(UnitsEnum baseUnit, DataTypeEnum dataType, IEnumerable<UnitPair> unitsPairs)
        {
            BaseUnit = baseUnit;
            DataType = dataType;

            Units = new Dictionary<UnitsEnum, UnitPair>();

            Units.Add(BaseUnit, new UnitPair(baseUnit, 1));

            //Add unique units
            foreach (var unit in unitsPairs)
                if (!Units.ContainsKey(unit.Unit))
                    Units.Add(unit.Unit, unit);
        }

        public bool IsConvertable(UnitsEnum unit)
        {
            return Units.ContainsKey(unit) || BaseUnit == unit;
        }

        /// <summary>
        /// Moves the reading into the base unit with the source pair's ToBase, then out with the
        /// target pair's FromBase. For example 212 °F to Kelvin in the temperature group: (212 -
        /// 32) * 5 / 9 = 100 °C, then 100 + 273.15 = 373.15 K. Throws when either unit is outside
        /// this group.
        /// </summary>
        public decimal ConvertUnits(decimal mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits)
        {
            if (IsConvertable(eCurrentUnits) && IsConvertable(eNewUnits))
            {           
                var result = mReading;
                var currentUnits = Units.ContainsKey(eCurrentUnits) ?
                    Units[eCurrentUnits] : Units[BaseUnit];

                var newUnits = Units.ContainsKey(eNewUnits) ?
                    Units[eNewUnits] : Units[BaseUnit];

                if(Units.ContainsKey(eNewUnits))
                {
                    newUnits = Units[eNewUnits];                    
                }

                return newUnits.FromBase(currentUnits.ToBase(result));
            }

            throw new Exception("Unit group does not contain source or destination units.");
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", DataType.ToString(), BaseUnit.ToString());
        }
    }

    /// <summary>
    /// Mapping class between data types to enable the correct conversion
    /// between units within a unit group.
    /// </summary>
    internal partial class UnitPair
    {
        private UnitConversionDelegate m_FromBase;

        private UnitConversionDelegate m_ToBase;

        public UnitsEnum Unit { get; private set; }

        /// <summary>
        /// The first delegate converts from the base unit and the second back to it; in the
        /// temperature entries p * 9 / 5 + 32 is the fromBase for Fahrenheit.
        /// </summary>
        internal UnitPair(UnitsEnum unit, UnitConversionDelegate fromBase, UnitConversionDelegate toBase)
        {
            Unit = unit;
            m_ToBase = toBase;
            m_FromBase = fromBase;
        }

        public decimal FromBase(decimal value)
        {
            return m_FromBase(value);
        }

        public decimal ToBase(decimal value)
        {
            return m_ToBase(value);
        }

    };

    /// <summary>
    /// Unit class used to convert between unit types within the same group.
    /// e.g Litres per second to litres per minute 
    /// Metres to Centimetres etc...  
    /// </summary>
    /// <remarks>
    /// Perform all common unit conversions using this class.
    /// Add new types to the conversion list within this class.
    /// Cannot convert to Unknown units or different data types.
    /// 
    /// Unit enumerator Should be kept in ascending order to avoid errors.
    /// e.g
    /// LitresPerSecond = 0
    /// LitresPerMinute = 1 .
    /// </remarks>
    public class Unit : IComparable
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards; its order decides which
        /// group serves a unit found in several groups.
        /// </summary>
        private static UnitGroup[] UnitGroups = null;
        private static ResourceManager resourceManager = new ResourceManager("DalleRex.CommonData.Language", Assembly.GetExecutingAssembly());

        static Unit()
        {
            BuildUnitGroups();
        }

        /// <summary>
        /// Build the conversion table of delegates to speed up conversion time.
        /// Simple matching as we don't need to add them all, just the unique values   
        /// </summary>
        private static void BuildUnitGroups()
        {
            var unitGroups = new List<UnitGroup>();

            // Each factor is the amount of that unit equal to one litre per second, e.g. 60 for
            // litres per minute and 3.6 for cubic metres per hour.
            var flowList = new UnitPair[]{
                new UnitPair(UnitsEnum.LitresPerMinute, 60m),
                new UnitPair(UnitsEnum.LitresPerHour, 3600m),
                new UnitPair(UnitsEnum.CubicMetresPerSecond, 0.001m),
                new UnitPair(UnitsEnum.CubicMetresPerHour, 3.6m),
                new UnitPair(UnitsEnum.MegaLitresPerDay, 0.0864m),
                new UnitPair(UnitsEnum.USGallonsPerSecond, 0.264172052m),
                new UnitPair(UnitsEnum.USGallonsPerMinute, 15.850323120m),
                new UnitPair(UnitsEnum.USGallonsPerHour, 951.019387200m),
                new UnitPair(UnitsEnum.USGallonsPerDay, 22824.465292800m),
                new UnitPair(UnitsEnum.USMegaGallonsPerDay, 0.0228244652928m),
                new UnitPair(UnitsEnum.CubicFeetPerSecond, 0.0353146667m),
                new UnitPair(UnitsEnum.CubicFeetPerMinute, 2.11888m),
                new UnitPair(UnitsEnum.CubicFeetPerHour, 127.1328m),
                new UnitPair(UnitsEnum.CubicFeetPerDay, 3051.1872m),
             };
            // Flow and FlowMeter share the same UnitPair array, so both offer the same units and
            // give the same results.
            unitGroups.Add(new UnitGroup(UnitsEnum.LitresPerSecond, DataTypeEnum.Flow, flowList));
            unitGroups.Add(new UnitGroup(UnitsEnum.LitresPerSecond, DataTypeEnum.FlowMeter, flowList));

            // One shared list serves Height, Depth, Pressure and the other lengths and levels, all
            // based on Metres, so pressure units convert through a metres equivalent. For example,
            // 1 Metres maps to 98.0584 MilliBar.
            var distanceList = new UnitPair[]{
                new UnitPair(UnitsEnum.MilliMetres, 1000m), 
                new UnitPair(UnitsEnum.Feet, 3.2808399m),
                new UnitPair(UnitsEnum.Inches, 39.3700787m), 
                new UnitPair(UnitsEnum.Centimetres, 100m),               
                new UnitPair(UnitsEnum.MilliBar, 98.0584m), 
                new UnitPair(UnitsEnum.PoundsPerSquareInch, 1.4223m),
                new UnitPair(UnitsEnum.Bar, 0.0980584m), 
                new UnitPair(UnitsEnum.Kilopascals, 9.804139432m),
                new UnitPair(UnitsEnum.Megapascals, 0.009804139432m),
                new UnitPair(UnitsEnum.KilogramsPerCentimetreSquared, 0.099997246m),
                new UnitPair(UnitsEnum.Pascal, 9804.139432m),
                };

            // Six data types share this list and base. The static conversions take no data type,
            // so any two units here convert through Metres whatever the reading measures, e.g.
            // Feet to Bar.
            unitGroups.Add(new UnitGroup(UnitsEnum.Metres, DataTypeEnum.Height, distanceList));
            unitGroups.Add(new UnitGroup(UnitsEnum.Metres, DataTypeEnum.Depth, distanceList));
            unitGroups.Add(new UnitGroup(UnitsEnum.Metres, DataTypeEnum.Pressure, distanceList));
            unitGroups.Add(new UnitGroup(UnitsEnum.Metres, DataTypeEnum.SignedPressure, distanceList));
            unitGroups.Add(new UnitGroup(UnitsEnum.Metres, DataTypeEnum.WATERLEVEL, distanceList));
            unitGroups.Add(new UnitGroup(UnitsEnum.Metres, DataTypeEnum.PipeDiameter, distanceList));

                // Factors are amounts per cubic metre, e.g. 1000 litres; Volume and Totals share
                // the list.
                var volumeList = new UnitPair[]{
                new UnitPair(UnitsEnum.Litres, 1000m),
                new UnitPair(UnitsEnum.Kilolitre, 1m),
                new UnitPair(UnitsEnum.CubicFeet, 35.3146667m),
                new UnitPair(UnitsEnum.USGallons, 264.172052m),                
                new UnitPair(UnitsEnum.USMegaGallons, 0.000264172052m)
             };
            unitGroups.Add(new UnitGroup(UnitsEnum.CubicMetres, DataTypeEnum.Volume, volumeList));
            unitGroups.Add(new UnitGroup(UnitsEnum.CubicMetres, DataTypeEnum.Totals, volumeList));

            // Rainfall is based on millimetres per hour, so millimetres per day is 24. All four of
            // its units also sit in the Velocity group below; as Rainfall comes first, a
            // conversion among them uses it, and the two agree (Velocity's 86400000 / 3600000 is
            // also 24).
            unitGroups.Add(new UnitGroup(UnitsEnum.MilliMetresPerHour, DataTypeEnum.Rainfall, new UnitPair[]{
                new UnitPair(UnitsEnum.MilliMetresPerSecond, 0.000277777778m),
                new UnitPair(UnitsEnum.MilliMetresPerDay, 24m),
                new UnitPair(UnitsEnum.InchesPerSecond, 0.000010936133m),
             }));

            unitGroups.Add(new UnitGroup(UnitsEnum.MetresPerSecond, DataTypeEnum.Velocity, new UnitPair[]{
                new UnitPair(UnitsEnum.MilliMetresPerSecond, 1000m),
                new UnitPair(UnitsEnum.MilliMetresPerHour, 3600000m),
                new UnitPair(UnitsEnum.MilliMetresPerDay, 86400000m),
                new UnitPair(UnitsEnum.InchesPerSecond, 39.3700787m),
                new UnitPair(UnitsEnum.FeetPerSecond, 3.2808399m),
             }));

            // Groups with no pairs hold only their base unit, so they list one unit and convert
            // only to themselves.
            unitGroups.Add(new UnitGroup(UnitsEnum.Unitless, DataTypeEnum.pH, new UnitPair[]{}));

            unitGroups.Add(new UnitGroup(UnitsEnum.Hazen, DataTypeEnum.Colour, new UnitPair[] { }));

            unitGroups.Add(new UnitGroup(UnitsEnum.NTU, DataTypeEnum.Turbidity, new UnitPair[] { }));

            // Chlorine and DissolvedOxygen both use milligrams per litre.
            unitGroups.Add(new UnitGroup(UnitsEnum.MilliGramsPerLitre, DataTypeEnum.Chlorine, new UnitPair[] { }));
            unitGroups.Add(new UnitGroup(UnitsEnum.MilliGramsPerLitre, DataTypeEnum.DissolvedOxygen, new UnitPair[] { }));

            unitGroups.Add(new UnitGroup(UnitsEnum.Volts, DataTypeEnum.REDOX, new UnitPair[] {
                new UnitPair(UnitsEnum.MilliVolt, 1000),
            }));

            unitGroups.Add(new UnitGroup(UnitsEnum.MicroSiemens, DataTypeEnum.Conductivity, new UnitPair[] { 
                new UnitPair(UnitsEnum.MilliSiemens, 1000),
            }));

            // Temperature needs offsets, so it passes explicit delegates instead of a factor: 100
            // °C gives 212 °F and 373.15 K, and 32 °F gives 0 °C.
            unitGroups.Add(new UnitGroup(UnitsEnum.DegreesCentigrade, DataTypeEnum.Temperature, new UnitPair[] { 
                new UnitPair(UnitsEnum.DegreesFarenheit, 
                    (p)=> { return p * 9 / 5 + 32; },
                    (p)=> { return (p - 32) * 5 / 9; }),
                new UnitPair(UnitsEnum.DegreesKelvin, 
                    (p)=> { return p + 273.15m; },
                    (p)=> { return p - 273.15m; }),
            }));           

            unitGroups.Add(new UnitGroup(UnitsEnum.MilliJoulesPerCentimetreSquared, DataTypeEnum.UVEnergy, new UnitPair[] { }));
            unitGroups.Add(new UnitGroup(UnitsEnum.MilliWattsPerCentimetreSquared, DataTypeEnum.UVIntensity, new UnitPair[] { }));

            // Pulse and event counts have no other units.
            unitGroups.Add(new UnitGroup(UnitsEnum.Pulse, DataTypeEnum.Pulse, new UnitPair[] { }));
            unitGroups.Add(new UnitGroup(UnitsEnum.Event, DataTypeEnum.Event, new UnitPair[] { }));

            UnitGroups = unitGroups.ToArray();
        }


        /// <summary>
        /// Array.Clone makes a shallow copy: callers get their own array but the same UnitGroup
        /// objects.
        /// </summary>
        private static IEnumerable<UnitGroup> GetUnitGroups()
        {
            return UnitGroups.Clone() as UnitGroup[];
        }

        /// <summary>
        /// Every unit from every group once, as new Unit objects; Distinct works on the enum
        /// values, so a unit in several groups, such as LitresPerSecond, appears once.
        /// </summary>
        private static List<Unit> GetAllUnits()
        {
            //Get all the units from all the groups
            return GetUnitGroups()
                .SelectMany(p => p.Units.Keys.Concat(new[] { p.BaseUnit }))
                .Distinct()
                .Select(p => new Unit(p))
                .ToList();
        }

        private UnitsEnum m_eDataUnitsType = UnitsEnum.Unknown;

        public Unit(UnitsEnum eDataType)
        {
            m_eDataUnitsType = eDataType;
        }

        public Unit() : this(UnitsEnum.Unknown) { }

        public int Index
        {
            get { return (int)m_eDataUnitsType; }
        }

        public UnitsEnum Enum
        {
            get { return m_eDataUnitsType; }
            set { m_eDataUnitsType = value; }
        }

        public string Description { get { return GetDescription(Enum); } }

        public string Abbreviation { get { return GetAbbreviation(Enum); } }

        /// <summary>
        /// Converts through decimal and back. Convert.ToDecimal throws OverflowException for NaN,
        /// infinity and values beyond decimal's range; a pair in no common group throws
        /// UnitConversionException.
        /// </summary>
        public static double ConvertUnits(double mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits)
        {
            //Don't convert an error...obviously
            if (mReading == LoggingFunction.NO_VALUE)
                return mReading;

            return Convert.ToDouble(ConvertUnits(Convert.ToDecimal(mReading), eCurrentUnits, eNewUnits));
        }

        /// <summary>
        /// The unit check and group lookup run at once, so an unconvertible pair throws here, but
        /// each value is converted, and may overflow, only when the result is enumerated.
        /// </summary>
        public static IEnumerable<double> ConvertUnits(IEnumerable<double> mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits)
        {
            return
                ConvertUnits(mReading.Select(p => Convert.ToDecimal(p)), eCurrentUnits, eNewUnits)
                    .Select(p => Convert.ToDouble(p));
        }

        /// <summary>
        /// Wraps the value in a one-item array and forces it with First, so any failure surfaces in
        /// this call.
        /// </summary>
        public static decimal ConvertUnits(decimal mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits)
        {
            //Don't convert an error...obviously
            if (mReading == Convert.ToDecimal(LoggingFunction.NO_VALUE))
                return mReading;

            return ConvertUnits(new[] { mReading }, eCurrentUnits, eNewUnits).First();
        }        

        /// <summary>
        /// Equal units return the input sequence itself, even for units in no group such as
        /// Unknown. Otherwise the first group holding both units is used; the result is a deferred
        /// Select that re-reads the input on each enumeration and leaves NO_VALUE entries as they
        /// are.
        /// </summary>
        public static IEnumerable<decimal> ConvertUnits(IEnumerable<decimal> mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits)
        {
            //Are we trying to convert the sam unit type?
            if (eCurrentUnits.Equals(eNewUnits))
            {
                return mReading;
            }
            
            UnitGroup matchGroup = null;
           
            foreach (var group in UnitGroups)
            {
                //Can we convert between the types in this group?
                if (group.IsConvertable(eCurrentUnits) && group.IsConvertable(eNewUnits))
                {
                    //Then we can use this delegate to convert between units.
                    matchGroup = group;
                    break;
                }
            }

            // Null when no group holds both units, e.g. Metres to Litres, which lie in different
            // lists.
            if (matchGroup != null)
            {
                return mReading.Select(p => 
                    p == Convert.ToDecimal(LoggingFunction.NO_VALUE) ?
                        p :
                        matchGroup.ConvertUnits(p, eCurrentUnits, eNewUnits));                
            }
            else
            {
                throw new UnitConversionException(eCurrentUnits, eNewUnits);
            }
        }

        /// <summary>
        /// Any exception, including an unconvertible pair or overflow, is caught; the result is
        /// then the unchanged input.
        /// </summary>
        public static bool TryConvertUnits(decimal mReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits, out decimal mResult)
        {
            try
            {
                mResult = ConvertUnits(mReading, eCurrentUnits, eNewUnits);

                return true;
            }
            catch
            {
                mResult = mReading;

                return false;
            }
        }

        /// <summary>
        /// The explicit cast to decimal runs before the guarded call, so NaN, infinity or an
        /// out-of-range value throws OverflowException from this method. On failure mDecimal
        /// already holds the input, so mResult is the input round-tripped through decimal.
        /// </summary>
        public static bool TryConvertUnits(double dReading, UnitsEnum eCurrentUnits, UnitsEnum eNewUnits, out double mResult)
        {
            decimal mDecimal = 0;

            if(TryConvertUnits((decimal)dReading, eCurrentUnits, eNewUnits, out mDecimal))
            {
                mResult = Convert.ToDouble(mDecimal);
                return true;
            }
            else
            {
                mResult = Convert.ToDouble(mDecimal);
                return false;
            }
        }

        /// <summary>
        /// Get the units available for the given type of data
        /// </summary>
        public static IEnumerable<Unit> UnitsFromDataType(DataTypeEnum dataType)
        {
            // Each data type appears in one group in the table, so this yields that group's units,
            // base included, or nothing for a data type with no group; Temperature gives
            // DegreesCentigrade, DegreesFarenheit and DegreesKelvin.
            return GetUnitGroups()
                .Where(u => u.DataType == dataType)
                .SelectMany(u => u.Units.Keys, (u, k) => new Unit(k));
        }

        /// <summary>
        /// Get list of units that the given unit is convertible
        /// </summary>
        public static IEnumerable<Unit> GetConvertibleUnits(DataTypeEnum dataType, UnitsEnum unit)
        {
            // Like UnitsFromDataType, but empty unless the unit belongs to that data type's group;
            // the unit itself is in the result. Temperature with Metres gives nothing.
            return GetUnitGroups()
                .Where(u => u.DataType == dataType && u.IsConvertable(unit))
                .SelectMany(u => u.Units.Keys, (u, k) => new Unit(k));
        }

        /// <summary>
        /// Reads the field directly, so the argument must not be null.
        /// </summary>
        public static implicit operator UnitsEnum(Unit value)
        {
            return value.m_eDataUnitsType;
        }

        public static implicit operator Unit(UnitsEnum value)
        {
            return new Unit(value);
        }        

        public override string ToString()
        {
            return GetDescription(Enum);
        }

        public string ToString(CultureInfo culture)
        {
            return GetDescription(Enum, culture);
        }        

        public static string GetDescription(UnitsEnum eDataUnits)
        {
            return GetDescription(eDataUnits, CultureInfo.CurrentUICulture);            
        }

        /// <summary>
        /// Looks up sUnit_ plus the enum's first declared name; with no resource for the culture it
        /// falls back to that name in angle brackets, e.g. &lt;Metres&gt;.
        /// </summary>
        public static string GetDescription(UnitsEnum eDataUnits, CultureInfo culture)
        {
            var resource = Language.ResourceManager.GetString(
                string.Format("sUnit_{0}", AttributeHelper.GetEnumName(eDataUnits)),
                culture);

            return resource == null ?
                "<" + AttributeHelper.GetEnumName(eDataUnits) + ">" : 
                resource;
        }

        /// <summary>
        /// Empty string when the enum field has no UnitDetails attribute.
        /// </summary>
        public static string GetAbbreviation(UnitsEnum eDataUnits)
        {
            var me = AttributeHelper.GetEnumValueAttribute<UnitDetails>(eDataUnits); 

            if(me != null)
                return me.Abbreviation;

            return string.Empty;
        }

        public static Unit Parse(string text)
        {
            Unit result = null;
            if (!TryParse(text, out result))
                throw new FormatException("Unrecognised Unit string.");
            else
                return result;
        }

        /// <summary>
        /// Checks each unit's abbreviation, then its invariant description, then its current UI
        /// description; the first unit with any match wins, so text shared by two units resolves to
        /// whichever GetAllUnits lists first.
        /// </summary>
        public static bool TryParse(string text, out Unit result)
        {
            result = null;
            foreach (Unit value in GetAllUnits())
            {
                if (value.Abbreviation == text)
                {
                    // matched on abbreviation                    
                    result = value;
                    return true;
                }

                if (value.ToString(CultureInfo.InvariantCulture) == text)
                {
                    // matched on text
                    result = value;
                    return true;
                }
                 
                if (value.Description == text)
                {
                    // matched on description
                    result = value;
                    return true; 
                }
            }
            return false;
        }

        /// <summary>
        /// Units are equal by enum value; any other object, a bare UnitsEnum included, falls back
        /// to reference equality and so is not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Unit)
                return (obj as Unit).Enum.Equals(Enum);
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the enum alone, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Enum.GetHashCode();
        }

        /// <summary>
        /// Orders by the enum's numeric value; a non-Unit argument, null included, compares as
        /// equal (0).
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Unit)
            {
                var unit = obj as Unit;
                if (Enum == unit.Enum)
                    return 0;
                else if (Enum > unit.Enum)
                    return 1;
                else
                    return -1;
            }
            else
                return 0;
        }
    }
}
