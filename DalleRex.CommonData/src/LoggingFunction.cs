/*
 * Defines a fixed, numbered set of measurement functions and a wrapper class that turns a function
 * into display text, parses text back into a function and picks its default units. Display text is
 * either a fixed English name or a resource string for the current UI culture. Parsing upper-cases
 * the input and searches it for both forms, testing the functions in a fixed order. Default units
 * come first from the unit groups that DataUnitsType returns, and a built-in switch is used only
 * when no group matches. Implicit conversions let the wrapper and the enum stand in for each
 * other, and equality and hashing both go by the wrapped value.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace DalleRex.CommonData
{
    /// <summary>
    /// NOTE: DO NOT RENAME/MODIFY/SHUFFLE / REARRANGE!! As these values are saved in pdapw files as enum values!!!
    /// </summary>
    public enum LoggingFunctionEnum
    {
        /// <summary>
        /// Members are stored by their numeric value, so adding a new one just before LASTENUM
        /// keeps the saved values of all earlier members unchanged.
        /// </summary>
        Unknown,
        /// <summary>
        /// None is a real choice with its own text and units (DataUnitsEnum.None). Unknown is
        /// different: parsing returns it when nothing matches, Parse turns it into an exception,
        /// and GetDefaultUnits throws when its fallback switch reaches it.
        /// </summary>
        None,
        Flow,
        Pressure,
        Depth,
        Volume,
        Chlorine,
        Colour,
        Turbidity,
        Temperature,
        Rainfall,
        REDOX,
        pH,
        DissolvedOxygen,
        Conductivity,
        Height,
        ChangeOfState,
        Velocity,
        Energy,
        Power,
        /// <summary>
        /// Counting from Unknown = 0 up to Power = 19, LASTENUM takes the value 20, which equals
        /// the number of real members before it.
        /// </summary>
        LASTENUM//must always be last in enum
    }

    /// <summary>
    /// Wraps a LoggingFunctionEnum so it can be shown, parsed and mapped to default units, and
    /// converts implicitly to and from the enum.
    /// </summary>
    public class LoggingFunctionType
    {
        /// <summary>
        /// Both constructors overwrite this field, and the parameterless one writes Unknown again,
        /// so this initialiser only restates the default.
        /// </summary>
        LoggingFunctionEnum m_eLoggingFunction = LoggingFunctionEnum.Unknown;

        /// <summary>
        /// Any value is accepted, including a number cast to the enum that names no member. Such a
        /// value shows as the Unknown text and gets DataUnitsEnum.Unknown from the fallback switch.
        /// </summary>
        public LoggingFunctionType(LoggingFunctionEnum value)
        {
            m_eLoggingFunction = value;
        }

        public LoggingFunctionType()
            : this(LoggingFunctionEnum.Unknown)
        {
        }

        /// <summary>
        /// Equals and GetHashCode both read this value, so setting it changes how the wrapper
        /// compares and hashes. Leave it unchanged while the wrapper is a key in a hashed
        /// collection.
        /// </summary>
        public LoggingFunctionEnum LoggingFunctionEnum
        {
            get
            {
                return m_eLoggingFunction;
            }
            set
            {
                m_eLoggingFunction = value;
            }
        }

        /// <summary>
        /// Description returns the localised form, so the same wrapper shows different text under
        /// different UI cultures. Use ToString(true) when a fixed English name is needed.
        /// </summary>
        public string Description
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// Localised names are looked up by "sr" keys in the Language resources of this assembly.
        /// </summary>
        static ResourceManager resourceManager = new ResourceManager("DalleRex.CommonData.Language", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Returns the localised name; ResourceManager.GetString(name) picks the resource set for
        /// the thread's current UI culture.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }
        /// <summary>
        /// With bEnglishValue true the fixed English name is returned; otherwise the resource
        /// string for the current UI culture. Unknown, LASTENUM and any unlisted value all give the
        /// "Unknown" text.
        /// </summary>
        public string ToString(bool bEnglishValue)
        {
            string strRet;
            // The thread culture is saved and put back in the finally block, so a lookup always
            // leaves CurrentCulture as it found it.
            System.Globalization.CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                switch (m_eLoggingFunction)
                {
                    case LoggingFunctionEnum.None:        strRet = (bEnglishValue) ? "None" : resourceManager.GetString("srNone"); break;
                    case LoggingFunctionEnum.Flow:        strRet = (bEnglishValue) ? "Flow" : resourceManager.GetString("srFlow"); break;
                    case LoggingFunctionEnum.Pressure:    strRet = (bEnglishValue) ? "Pressure" : resourceManager.GetString("srPressure"); break;
                    case LoggingFunctionEnum.Depth:       strRet = (bEnglishValue) ? "Depth" : resourceManager.GetString("srDepth"); break;
                    case LoggingFunctionEnum.Volume:      strRet = (bEnglishValue) ? "Volume" : resourceManager.GetString("srVolume"); break;
                    case LoggingFunctionEnum.Chlorine:    strRet = (bEnglishValue) ? "Chlorine" : resourceManager.GetString("srChlorine"); break;
                    case LoggingFunctionEnum.Colour:      strRet = (bEnglishValue) ? "Colour" : resourceManager.GetString("srColour"); break;
                    case LoggingFunctionEnum.Turbidity:   strRet = (bEnglishValue) ? "Turbidity" : resourceManager.GetString("srTurbidity"); break;
                    case LoggingFunctionEnum.Temperature: strRet = (bEnglishValue) ? "Temperature" : resourceManager.GetString("srTemperature"); break;
                    case LoggingFunctionEnum.Rainfall:    strRet = (bEnglishValue) ? "Rainfall" : resourceManager.GetString("srRainfall"); break;
                    case LoggingFunctionEnum.REDOX:       strRet = (bEnglishValue) ? "REDOX" : resourceManager.GetString("srREDOX"); break;
                    // The English text is "PH" rather than "pH". ParseNoException upper-cases its
                    // input anyway, and "PH" contains none of the keywords tested before pH, so
                    // this text parses back to pH.
                    case LoggingFunctionEnum.pH:          strRet = (bEnglishValue) ? "PH" : resourceManager.GetString("srPH"); break;
                    // ParseNoException reads this spaced English form back through its "DISSOLVED
                    // OXYGEN" test.
                    case LoggingFunctionEnum.DissolvedOxygen: strRet = (bEnglishValue) ? "Dissolved Oxygen" : resourceManager.GetString("srDissolvedOxygen"); break;
                    case LoggingFunctionEnum.Conductivity: strRet = (bEnglishValue) ? "Conductivity" : resourceManager.GetString("srConductivity"); break;
                    case LoggingFunctionEnum.Height:       strRet = (bEnglishValue) ? "Height" : resourceManager.GetString("srHeight"); break;
                    // ParseNoException reads this spaced English form back through its "CHANGE OF
                    // STATE" test, next to the unspaced "CHANGEOFSTATE" test.
                    case LoggingFunctionEnum.ChangeOfState: strRet = (bEnglishValue) ? "Change Of State" : resourceManager.GetString("srChangeOfState"); break;
                    case LoggingFunctionEnum.Velocity: strRet = (bEnglishValue) ? "Velocity" : resourceManager.GetString("srVelocity"); break;
                    case LoggingFunctionEnum.Power: strRet = (bEnglishValue) ? "Power" : resourceManager.GetString("srPower"); break;
                    case LoggingFunctionEnum.Energy: strRet = (bEnglishValue) ? "Energy" : resourceManager.GetString("srEnergy"); break;
                    default:                              strRet = (bEnglishValue) ? "Unknown" : resourceManager.GetString("srUnknown"); break;
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
            }
            return strRet;
        }

        /// <summary>
        /// Matches by substring, checking each function in turn and stopping at the first hit, so
        /// the order of the tests decides ambiguous input. For example "PHOSPHATE" contains "PH"
        /// and gives pH, and anything containing "FLOW" gives Flow before later tests run. Text
        /// that matches nothing gives Unknown. A null value throws on ToUpper.
        /// </summary>
        public static LoggingFunctionEnum ParseNoException(string value)
        {
            LoggingFunctionEnum eRet = LoggingFunctionEnum.Unknown;
            // The input is upper-cased here and each resource name is upper-cased where it is
            // tested, using the same current culture. This makes every comparison case-insensitive
            // while keeping plain ordinal IndexOf matching.
            string strUpper = value.ToUpper();
            // Each branch accepts the English keyword and also the localised name for the current
            // UI culture. Text that ToString() produced in that culture therefore parses back,
            // provided no earlier test also hits it.
            if (strUpper.IndexOf("NONE") >= 0 || strUpper.IndexOf(resourceManager.GetString("srNone").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.None;
            }
            else if (strUpper.IndexOf("FLOW") >= 0 || strUpper.IndexOf(resourceManager.GetString("srFlow").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Flow;
            }
            else if (strUpper.IndexOf("PRESSURE") >= 0 || strUpper.IndexOf(resourceManager.GetString("srPressure").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Pressure;
            }
            else if (strUpper.IndexOf("DEPTH") >= 0 || strUpper.IndexOf(resourceManager.GetString("srDepth").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Depth;
            }
            else if (strUpper.IndexOf("VOLUME") >= 0 || strUpper.IndexOf(resourceManager.GetString("srVolume").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Volume;
            }
            else if (strUpper.IndexOf("CHLORINE") >= 0 || strUpper.IndexOf(resourceManager.GetString("srChlorine").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Chlorine;
            }
            else if (strUpper.IndexOf("COLOUR") >= 0 || strUpper.IndexOf(resourceManager.GetString("srColour").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Colour;
            }
            else if (strUpper.IndexOf("TURBIDITY") >= 0 || strUpper.IndexOf(resourceManager.GetString("srTurbidity").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Turbidity;
            }
            else if (strUpper.IndexOf("TEMPERATURE") >= 0 || strUpper.IndexOf(resourceManager.GetString("srTemperature").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Temperature;
            }
            else if (strUpper.IndexOf("RAINFALL") >= 0 || strUpper.IndexOf(resourceManager.GetString("srRainfall").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Rainfall;
            }
            else if (strUpper.IndexOf("REDOX") >= 0 || strUpper.IndexOf(resourceManager.GetString("srREDOX").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.REDOX;
            }
            else if (strUpper.IndexOf("PH") >= 0 || strUpper.IndexOf(resourceManager.GetString("srPH").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.pH;
            }
            else if (strUpper.IndexOf("DISSOLVEDOXYGEN") >= 0 || strUpper.IndexOf("D.OXYGEN") >= 0 ||
                strUpper.IndexOf("DOCHLOROMINE") >= 0 || strUpper.IndexOf("DO/CHLOROMINE") >= 0 ||
                strUpper.IndexOf(resourceManager.GetString("srDissolvedOxygen").ToUpper()) >= 0 ||
                strUpper.IndexOf(resourceManager.GetString("srDOxygen").ToUpper()) >= 0 ||
                strUpper.IndexOf(resourceManager.GetString("srDOChloromine").ToUpper()) >= 0 ||
                strUpper.IndexOf(resourceManager.GetString("srDOChloromineLong").ToUpper()) >= 0 ||
                strUpper.IndexOf("DISSOLVED OXYGEN") >= 0)
            {
                // The DO names only reach this branch when every earlier test missed them. For
                // example, "DO/CHLOROMINE" does not contain "CHLORINE" (its letters run CHLORO
                // then MINE), so it skips the Chlorine test and is caught by the DOCHLOROMINE
                // alternatives here.
                eRet = LoggingFunctionEnum.DissolvedOxygen;
            }
            else if (strUpper.IndexOf("CONDUCTIVITY") >= 0 || strUpper.IndexOf(resourceManager.GetString("srConductivity").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Conductivity;
            }
            else if (strUpper.IndexOf("HEIGHT") >= 0 || strUpper.IndexOf(resourceManager.GetString("srHeight").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Height;
            }
            else if (strUpper.IndexOf("CHANGEOFSTATE") >= 0 ||
                strUpper.IndexOf("CHANGE OF STATE") >= 0 ||
                strUpper.IndexOf(resourceManager.GetString("srChangeOfState").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.ChangeOfState;
            }
            else if (strUpper.IndexOf("VELOCITY") >= 0 || strUpper.IndexOf(resourceManager.GetString("srVelocity").ToUpper()) >= 0 )
            {
                eRet = LoggingFunctionEnum.Velocity;
            }
            else if (strUpper.IndexOf("POWER") >= 0 || strUpper.IndexOf(resourceManager.GetString("srPower").ToUpper()) >= 0)
            {
                // Power is tested before Energy, so text that holds both words, such as "POWER
                // ENERGY", gives Power.
                eRet = LoggingFunctionEnum.Power;
            }
            else if (strUpper.IndexOf("ENERGY") >= 0 || strUpper.IndexOf(resourceManager.GetString("srEnergy").ToUpper()) >= 0)
            {
                eRet = LoggingFunctionEnum.Energy;
            }
            // If every test missed, eRet is still the Unknown it started with. Parse relies on
            // that to tell a failed match from a real one.
            return eRet;
        }

        /// <summary>
        /// Same matching as ParseNoException, but text that matches nothing throws
        /// LoggedDataException naming the input.
        /// </summary>
        public static LoggingFunctionEnum Parse(string value)
        {
            LoggingFunctionEnum eRet = LoggingFunctionType.ParseNoException(value);
            if (eRet == LoggingFunctionEnum.Unknown)
            {
                // The message is the localised unknown-function text followed by the input in
                // brackets. For example, input "XYZ" gives "<text> (XYZ)".
                throw new LoggedDataException(string.Format("{0} ({1})", resourceManager.GetString("srUnknownLoggingFunction"), value));
            }
            return eRet;
        }


        /// <summary>
        /// The wrapper passed in must not be null, because its field is read directly.
        /// </summary>
        public static implicit operator LoggingFunctionEnum(LoggingFunctionType value)
        {
            return value.m_eLoggingFunction;
        }

        /// <summary>
        /// Each conversion builds a new wrapper, so two conversions of Flow are separate objects.
        /// They compare equal through Equals, but == compares references because this class defines
        /// no equality operator.
        /// </summary>
        public static implicit operator LoggingFunctionType(LoggingFunctionEnum value)
        {
            return new LoggingFunctionType(value);
        }

        /// <summary>
        /// Uses the same lookup as the static overload, so it throws in the same case, when the
        /// wrapped value is Unknown.
        /// </summary>
        public DataUnitsEnum GetDefaultUnits()
        {
            return GetDefaultUnits(m_eLoggingFunction);
        }

        /// <summary>
        /// A unit group whose DataType matches wins; the switch below is used only when no group
        /// matches. Unknown throws, and any value the switch does not list returns
        /// DataUnitsEnum.Unknown.
        /// </summary>
        public static DataUnitsEnum GetDefaultUnits(LoggingFunctionEnum eLoggingFunction)
        {
            // Groups are checked in the order GetUnitGroups returns them, and the first group
            // whose DataType matches supplies its BaseUnit. If two groups share a data type, the
            // earlier one wins.
            foreach (UnitGroup unitgroup in DataUnitsType.GetUnitGroups())
            {
                if (unitgroup.DataType == eLoggingFunction)
                {
                    return unitgroup.BaseUnit;
                }
            }

            // This starting value is what comes back for a value the switch does not list, such as
            // LASTENUM or a number cast to the enum.
            DataUnitsEnum eRet = DataUnitsEnum.Unknown;
            switch (eLoggingFunction)
            {
                case LoggingFunctionEnum.None: eRet = DataUnitsEnum.None; break;
                case LoggingFunctionEnum.Flow: eRet = DataUnitsEnum.LitresPerSecond; break;
                case LoggingFunctionEnum.Pressure: eRet = DataUnitsEnum.Metres; break;
                // Depth and Pressure share Metres in this fallback, while Height uses MilliMetres.
                case LoggingFunctionEnum.Depth: eRet = DataUnitsEnum.Metres; break;
                case LoggingFunctionEnum.Volume: eRet = DataUnitsEnum.CubicMetres; break;
                case LoggingFunctionEnum.Chlorine: eRet = DataUnitsEnum.MilliGramsPerLitre; break;
                case LoggingFunctionEnum.Colour: eRet = DataUnitsEnum.Hazen; break;
                case LoggingFunctionEnum.Turbidity: eRet = DataUnitsEnum.NTU; break;
                case LoggingFunctionEnum.Temperature: eRet = DataUnitsEnum.DegreesCentigrade; break;
                case LoggingFunctionEnum.Rainfall: eRet = DataUnitsEnum.MilliMetresPerDay; break;
                case LoggingFunctionEnum.REDOX: eRet = DataUnitsEnum.Volts; break;
                case LoggingFunctionEnum.pH: eRet = DataUnitsEnum.Unitless; break;
                // DissolvedOxygen falls back to the same MilliGramsPerLitre unit as Chlorine.
                case LoggingFunctionEnum.DissolvedOxygen: eRet = DataUnitsEnum.MilliGramsPerLitre; break;
                case LoggingFunctionEnum.Conductivity: eRet = DataUnitsEnum.MicroSiemens; break;
                case LoggingFunctionEnum.Height: eRet = DataUnitsEnum.MilliMetres; break;
                case LoggingFunctionEnum.ChangeOfState: eRet = DataUnitsEnum.OnOff; break;
                case LoggingFunctionEnum.Velocity: eRet = DataUnitsEnum.MetresPerSecond; break;
                case LoggingFunctionEnum.Energy: eRet = DataUnitsEnum.KilowattHour; break;
                case LoggingFunctionEnum.Power: eRet = DataUnitsEnum.Kilowatt; break;
                //Value could not be found
                case LoggingFunctionEnum.Unknown: throw new Exception("Unknown logging function");
            }
            return eRet;
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same function; any other type falls back to
        /// reference equality. GetHashCode hashes the function to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null is never equal, which matches the usual Equals contract.
            if (obj == null)
                return false;
            if (obj is LoggingFunctionType)
            {
                // The is check above ensures the as cast cannot yield null here. Two wrappers
                // holding Flow are therefore equal even though they are separate objects.
                return this.LoggingFunctionEnum == (obj as LoggingFunctionType).LoggingFunctionEnum;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashing the enum value means two equal wrappers, which hold the same value, always
            // get the same hash.
            return m_eLoggingFunction.GetHashCode();
        }
    }
}
