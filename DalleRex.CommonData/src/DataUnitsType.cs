/*
 * Holds a logged data unit and provides its conversion, description and parsing. A static table of
 * unit groups is built once when the type is first used. Each group ties a logging function to a
 * base unit and the other units it can reach. ConvertUnits picks the first group that contains
 * both units and passes the arithmetic to it. GetDescription turns a unit into localised or
 * English text, and Parse turns such text back into a unit. GetDefaultUnits and SetDefaultUnits
 * store each function's preferred units in the "DefaultUnits" config section through these text
 * forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.Text;
using Valmebex.Utilities;
using System.Linq;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Wraps a single DataUnitsEnum value. Implicit conversions in both directions let the wrapper
	/// and the enum be used in place of each other. Equals, GetHashCode and CompareTo all work on
	/// the wrapped enum value alone.
	/// </summary>
	public class DataUnitsType : IComparable
	{
		/// <summary>
		/// Data Units Enum
		/// </summary>
		DataUnitsEnum m_eDataUnitsType = DataUnitsEnum.Unknown;

		/// <summary>
		/// The shared conversion table, in the order BuildUnitGroups adds the groups. The static
		/// constructor fills it before any static member can run, so code in this class never sees
		/// it as null unless BuildUnitGroups throws.
		/// </summary>
		static UnitGroup[] UnitGroups = null;
		/// <summary>
		/// The config section name. GetDefaultUnits reads from it and SetDefaultUnits writes to it,
		/// using the logging function's enum name as the key.
		/// </summary>
		static string DEFAULTUNITS = "DefaultUnits";
		/// <summary>
		/// Localised unit names are looked up from the "DalleRex.CommonData.Language" resources in
		/// this assembly. GetDescription builds the keys as "sr" plus the unit name, with an
		/// optional "Abr" suffix.
		/// </summary>
		static ResourceManager resourceManager = new ResourceManager( "DalleRex.CommonData.Language", Assembly.GetExecutingAssembly() );

		/// <summary>
		/// Returns a shallow copy of the group array. Callers cannot replace entries in the shared
		/// table, but they do share the UnitGroup objects in it.
		/// </summary>
		public static IEnumerable<UnitGroup> GetUnitGroups()
		{
			return UnitGroups.Clone() as IEnumerable<UnitGroup>;
		}

		/// <summary>
		/// Runs once, before the first instance or static member is used, so every conversion call
		/// finds the table already built.
		/// </summary>
		static DataUnitsType()
		{
			BuildUnitGroups();
		}

		/// <summary>
		/// The enum value is stored as given and is not checked against the unit table.
		/// </summary>
		public DataUnitsType( DataUnitsEnum eDataType )
		{		
			m_eDataUnitsType = eDataType;
		}

		/// <summary>
		/// The parameterless constructor starts as Unknown. That unit belongs to no group and has
		/// its own "srUnknown" description.
		/// </summary>
		public DataUnitsType()
			: this( DataUnitsEnum.Unknown )
		{ }
		/// <summary>
		/// Build a Unit group structure for conversion purposes.
		/// </summary>
		private static void BuildUnitGroups()
		{
			// Order matters. ConvertUnits and UnitsFromDataType both stop at the first matching
			// group, so a unit that appears in two groups uses whichever was added first.
			List<UnitGroup> unitGroups = new List<UnitGroup>();
			// The factors are how many of each unit make one litre per second of the base unit.
			// For example, 1 l/s is 60 l/min, 3600 l/h and 3.6 m3/h.
			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.LitresPerSecond,
				LoggingFunctionEnum.Flow,
				// Unit pair for flow.
				new UnitPair( DataUnitsEnum.LitresPerMinute, 60),
				new UnitPair( DataUnitsEnum.LitresPerHour, 3600),
				new UnitPair( DataUnitsEnum.CubicMetresPerSecond, 0.001M),
				new UnitPair( DataUnitsEnum.CubicMetresPerHour, 3.6M),
				new UnitPair( DataUnitsEnum.UnitsMegaLitresPerDay, 0.0864M),
				new UnitPair( DataUnitsEnum.UnitsUSGallonsPerSecond, 0.264172052M),
				new UnitPair( DataUnitsEnum.UnitsUSGallonsPerMinute, 15.850323120M),
				new UnitPair( DataUnitsEnum.UnitsUSGallonsPerHour, 951.019387200M),
				new UnitPair( DataUnitsEnum.UnitsUSGallonsPerDay, 22824.465292800M),
				new UnitPair( DataUnitsEnum.UnitsUSMegaGallonsPerDay, 0.0228244652928M ),
				new UnitPair( DataUnitsEnum.CubicFeetPerSecond, 0.0353146667M),
				new UnitPair( DataUnitsEnum.CubicFeetPerMinute, 2.11888M),
				new UnitPair( DataUnitsEnum.CubicFeetPerHour, 127.1328M),
				new UnitPair( DataUnitsEnum.CubicFeetPerDay, 3051.1872M)
			) );

			// Height, Depth and Pressure are all built from this one array with Metres as the
			// base. The pressure units listed here let a water-height reading also be shown as
			// mbar, psi or bar.
			UnitPair[] heightUnits = {
					new UnitPair( DataUnitsEnum.MilliMetres, 1000),
					new UnitPair( DataUnitsEnum.Feet, 3.2808399M),
					new UnitPair( DataUnitsEnum.Inches, 39.3700787M ),
					new UnitPair( DataUnitsEnum.Centimetres, 100),
					new UnitPair( DataUnitsEnum.MilliBar, 98.0584M),
					new UnitPair( DataUnitsEnum.UnitsPoundsPerSquareInch, 1.4223M),
					new UnitPair( DataUnitsEnum.Bar, 0.0980584M),
			};
			// Height is added before Depth and Pressure. For that reason, any Metres-to-Feet
			// conversion through ConvertUnits uses this group, even for pressure data.
			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.Metres,
				LoggingFunctionEnum.Height,
				heightUnits
			) );
			// Depth has its own group, so UnitsFromDataType(Depth) finds the height units.
			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.Metres,
				LoggingFunctionEnum.Depth,
				heightUnits
			) );

			// This group is built here but only added after the Volume group. That still places it
			// ahead of Velocity, which also holds MilliMetresPerSecond and MilliMetresPerDay.
			UnitGroup rainfallGroup = new UnitGroup(
				DataUnitsEnum.MilliMetresPerHour,
				LoggingFunctionEnum.Rainfall,
				new UnitPair( DataUnitsEnum.MilliMetresPerSecond, 0.000277777778M ),
				new UnitPair( DataUnitsEnum.MilliMetresPerDay, 24 ),
				new UnitPair( DataUnitsEnum.InchesPerSecond, 0.000010936133M )
			);
			// Pressure uses metres of head as its base. GetDefaultPressureUnits returns Metres to
			// match.
			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.Metres,
				LoggingFunctionEnum.Pressure,
				heightUnits
			) );

			// The factors are per cubic metre; for example, 1 m3 is 1000 litres.
			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.CubicMetres,
				LoggingFunctionEnum.Volume,
				new UnitPair( DataUnitsEnum.Litres, 1000),
				new UnitPair( DataUnitsEnum.CubicFeet, 35.3146667M ),
				new UnitPair( DataUnitsEnum.UnitsUSGallons, 264.172052M ),
				new UnitPair( DataUnitsEnum.UnitsUSMegaGallons, 0.000264172052M )
			) );
			// Because Rainfall comes before Velocity, converting mm/s to mm/day uses the Rainfall
			// factors. Here 0.000277777778 mm/s and 24 mm/day both equal 1 mm/h.
			unitGroups.Add( rainfallGroup );

			// Velocity is based on m/s; for example, 1 m/s is 1000 mm/s and 3600000 mm/h. Its
			// mm-based units are only reached through ConvertUnits when the other unit is m/s,
			// in/s or ft/s. Any pair of units that Rainfall also holds is handled by Rainfall
			// first.
			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.MetresPerSecond,
				LoggingFunctionEnum.Velocity,
				new UnitPair( DataUnitsEnum.MilliMetresPerSecond, 1000 ),
				new UnitPair( DataUnitsEnum.MilliMetresPerHour, 3600000 ),
				new UnitPair( DataUnitsEnum.MilliMetresPerDay, 86400000 ),
				new UnitPair( DataUnitsEnum.InchesPerSecond, 39.3700787M ),
				new UnitPair( DataUnitsEnum.FeetPerSecond, 3.2808399M )
			) );
			
			// This group and the others below that have no UnitPair list carry only their base
			// unit.
			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.Unitless,
				LoggingFunctionEnum.pH));

			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.Hazen,
				LoggingFunctionEnum.Colour));

			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.NTU,
				LoggingFunctionEnum.Turbidity));

			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.MilliGramsPerLitre,
				LoggingFunctionEnum.Chlorine));

			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.MilliGramsPerLitre,
				LoggingFunctionEnum.DissolvedOxygen));

			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.Volts,
				LoggingFunctionEnum.REDOX));

			// 1 µS is treated as the base, and 1000 is the MilliSiemens factor given for it.
			unitGroups.Add( new UnitGroup( 
				DataUnitsEnum.MicroSiemens,
				LoggingFunctionEnum.Conductivity,
				new UnitPair( DataUnitsEnum.MilliSiemens, 1000 )
			) );
			// Temperature is not a simple factor, so each pair gives a pair of lambdas: one from
			// Centigrade and one back to it. For example, 100 °C goes to 212 °F and back to 100
			// °C; 0 °C goes to 273.15 K.
			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.DegreesCentigrade,
				LoggingFunctionEnum.Temperature,
				new UnitPair( DataUnitsEnum.DegreesFarenheit, c => ( c * 9 / 5 ) + 32, d => ( d - 32 ) * 5 / 9 ),
				new UnitPair( DataUnitsEnum.DegreesKelvin, c => c + 273.15M, c => c - 273.15M )
			) );

			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.KilowattHour,
				LoggingFunctionEnum.Energy ) );

			unitGroups.Add( new UnitGroup(
				DataUnitsEnum.Kilowatt,
				LoggingFunctionEnum.Power ) );

			// This is the single assignment of the shared table; after it the table is only read.
			UnitGroups = unitGroups.ToArray();
		}
		/// <summary>
		/// Get the index number of the selected DataUnitsType.
		/// </summary>
		public int Index
		{
			get {
				// Returns the enum's underlying integer. This is the same value CompareTo orders
				// by.
				return (int)m_eDataUnitsType;
			}
		}
		/// <summary>
		/// Retrieve or store the DataUnitsType Enumertion.
		/// </summary>
		public DataUnitsEnum DataUnitsEnum
		{
			get { return m_eDataUnitsType; }
			set { m_eDataUnitsType = value; }
		}

		/// <summary>
		/// Get the long description for the selected units
		/// </summary>
		public string Description
		{
			// Returns the full localised name (not abbreviated). Parse accepts this form back.
			get { return ToString( false ); }
		}

		/// <summary>
		/// Get the short description for the select units.
		/// </summary>
		public string ShortDescription
		{
			// Returns the localised abbreviation, through the parameterless ToString.
			get { return ToString(); }
		}

		/// <summary>
		/// These hard-coded fallbacks are only used by GetDefaultUnits, when the config file has no
		/// entry for the function.
		/// </summary>
		private static DataUnitsEnum GetDefaultFlowUnits()
		{
			return DataUnitsEnum.LitresPerSecond;
		}
		private static DataUnitsEnum GetDefaultPressureUnits()
		{
			return DataUnitsEnum.Metres;
		}
		private static DataUnitsEnum GetDefaultHeightUnits()
		{
			return DataUnitsEnum.MilliMetres;
		}
		private static DataUnitsEnum GetDefaultVelocityUnits()
		{
			return DataUnitsEnum.MetresPerSecond;
		}
		private static DataUnitsEnum GetDefaultVolumeUnits()
		{
			return DataUnitsEnum.CubicMetres;
		}

		/// <summary>
		/// Reads the function's stored units from config and turns them into an enum through Parse.
		/// If the text is not recognised, Parse throws LoggedDataException, and that exception is
		/// passed on from here.
		/// </summary>
		public static DataUnitsEnum GetDefaultUnits( LoggingFunctionEnum a_enLoggingFunc, DataUnitsEnum a_enDataUnits )
		{
			// A new ConfigFile is made on every call, so a value saved by SetDefaultUnits is seen
			// the next time this runs.
			ConfigFile configFile = new ConfigFile();
			DataUnitsEnum eUnitsType = DataUnitsEnum.Unknown;
			switch( a_enLoggingFunc )
			{
				case LoggingFunctionEnum.Flow:
					// The fallback is the enum name, such as "LitresPerSecond". Parse recognises
					// it through its upper-case name case ("LITRESPERSECOND").
					eUnitsType = DataUnitsType.Parse( configFile.GetString( DEFAULTUNITS, LoggingFunctionEnum.Flow.ToString(), GetDefaultFlowUnits().ToString() ) );
					break;
				case LoggingFunctionEnum.Pressure:
					eUnitsType = DataUnitsType.Parse( configFile.GetString( DEFAULTUNITS, LoggingFunctionEnum.Pressure.ToString(), GetDefaultPressureUnits().ToString() ) );
					break;
				case LoggingFunctionEnum.Height:
					eUnitsType = DataUnitsType.Parse( configFile.GetString( DEFAULTUNITS, LoggingFunctionEnum.Height.ToString(), GetDefaultHeightUnits().ToString() ) );
					break;
				case LoggingFunctionEnum.Velocity:
					eUnitsType = DataUnitsType.Parse( configFile.GetString( DEFAULTUNITS, LoggingFunctionEnum.Velocity.ToString(), GetDefaultVelocityUnits().ToString() ) );
					break;
				case LoggingFunctionEnum.Volume:
					eUnitsType = DataUnitsType.Parse( configFile.GetString( DEFAULTUNITS, LoggingFunctionEnum.Volume.ToString(), GetDefaultVolumeUnits().ToString() ) );
					break;
				// Depth, ChangeOfState and every function without a case keep the units the caller
				// passed in. No config lookup is done for them.
				case LoggingFunctionEnum.Depth:
				case LoggingFunctionEnum.ChangeOfState:
				default:
					eUnitsType = a_enDataUnits;
					break;
			}
			return eUnitsType;
		}

		/// <summary>
		/// Cumulative functions are stored as totals, so they take the Volume default instead of
		/// their own function's default.
		/// </summary>
		public static DataUnitsEnum GetDefaultUnits( LoggingFunction a_objLoggingFunction )
		{
            LoggingFunctionEnum function = a_objLoggingFunction.Type.LoggingFunctionEnum;
			if( a_objLoggingFunction.IsCumulative() )
				function = LoggingFunctionEnum.Volume;

			return GetDefaultUnits( function, a_objLoggingFunction.DataUnits );
		}

		/// <summary>
		/// The value is written as the localised abbreviation from GetDescription. GetDefaultUnits
		/// can read it back because Parse first matches each unit's abbreviated description.
		/// </summary>
		static public void SetDefaultUnits( LoggingFunctionEnum a_enLoggingFunc, DataUnitsEnum a_objDataUnits )
		{
			ConfigFile configFile = new ConfigFile();
			configFile.SetString( DEFAULTUNITS, a_enLoggingFunc.ToString(), GetDescription( a_objDataUnits ) );
		}

		/// <summary>
		/// Works in decimal for the conversion. Any failure comes back as LoggingFunction.NO_VALUE,
		/// never as an exception.
		/// </summary>
		static public double ConvertUnits( double dReading, DataUnitsEnum eCurrentUnits, DataUnitsEnum eNewUnits )
		{
			try {
				// Casting a double to decimal throws OverflowException for NaN, infinity or
				// out-of-range values. The catch below turns that, and an unknown unit pair, into
				// NO_VALUE.
				return decimal.ToDouble(ConvertUnits( (decimal)dReading, eCurrentUnits, eNewUnits ));
			}
			catch
			{
				return LoggingFunction.NO_VALUE;
			}
		}

		/// <summary>
		/// The steps are: pass the NO_VALUE marker through unchanged, return equal units as they
		/// are, find the first group holding both units, and let that group convert. If no group
		/// holds both, it throws.
		/// </summary>
		static public decimal ConvertUnits( decimal mReading, DataUnitsEnum eCurrentUnits, DataUnitsEnum eNewUnits )
		{
			// The marker is checked before anything else, so a missing reading stays missing
			// whatever units are asked for.
			if( mReading == (decimal)LoggingFunction.NO_VALUE )
				return Convert.ToDecimal(LoggingFunction.NO_VALUE);
			
			UnitGroup UnitGroup = null;
			// Equal units return before the group search. This means even units with no group,
			// such as OnOff, convert to themselves without an error.
			if( eCurrentUnits == eNewUnits )
				return mReading;

			foreach( UnitGroup group in UnitGroups )
			{
				// The first group in table order wins. For example, Metres to Feet always resolves
				// to the Height group.
				if( group.IsConvertable( eCurrentUnits ) && group.IsConvertable( eNewUnits ) )
				{
					UnitGroup = group;
					break;
				}
			}

			decimal result;

			if( UnitGroup != null )
			{
				result = UnitGroup.ConvertUnits( mReading, eCurrentUnits, eNewUnits );
			}
			else
			{
				// The message uses the short localised descriptions of both units.
				throw new LoggedDataException( "Unable to convert data units from " + new DataUnitsType( eCurrentUnits ).ToString() + " to " + new DataUnitsType( eNewUnits ).ToString() );
			}

			return result;
		}

		/// <summary>
		/// On any failure the result is set to the input reading unchanged, and false is returned.
		/// </summary>
		static public bool TryConvertUnits( decimal mReading, DataUnitsEnum eCurrentUnits, DataUnitsEnum eNewUnits, out decimal mResult )
		{
			try
			{
				mResult = ConvertUnits( mReading, eCurrentUnits, eNewUnits );
				return true;
			}
			catch
			{
				mResult = mReading;
				return false;
			}
		}

		/// <summary>
		/// If conversion fails, result already holds the original reading, returned through the
		/// decimal overload. The caller therefore gets back the input value, not NO_VALUE.
		/// </summary>
		static public bool TryConvertUnits( double dReading, DataUnitsEnum eCurrentUnits, DataUnitsEnum eNewUnits, out double mResult )
		{
			decimal result = 0;
			if( TryConvertUnits( (decimal)dReading, eCurrentUnits, eNewUnits, out result ) )
			{
				mResult = (double)result;
				return true;
			}
			else
			{
				mResult = (double)result;
				return false;
			}
		}

		/// <summary>
		/// Get the units that we can go to.
		/// </summary>
		public DataUnitsType[] GetConvertableUnits()
		{
			// The function of the first group holding this unit, the group ConvertUnits would use.
			UnitGroup group = Array.Find( UnitGroups, g => g.IsConvertable( m_eDataUnitsType ) );
			// When no group holds the unit, the function is Unknown, and no group built here has
			// that function, so the result is an empty array.
			return GetConvertableUnits( group != null ? group.DataType : LoggingFunctionEnum.Unknown );
		}

		/// <summary>
		/// Get units that can be converted for the selected logging function
		/// </summary>
		public DataUnitsType[] GetConvertableUnits( LoggingFunctionEnum eLoggingFunction )
		{
			// The list depends only on the logging function, not on this instance's unit.
			return GetConvertableUnits( eLoggingFunction, m_eDataUnitsType );
		}

		/// <summary>
		/// Static method for retrieving conversion units
		/// </summary>
		public static DataUnitsType[] GetConvertableUnits( LoggingFunctionEnum eLoggingFunction, DataUnitsEnum eDataUnitsType )
		{
			// Only the logging function decides the result.
			return UnitsFromDataType( eLoggingFunction );
		}

		/// <summary>
		/// Lists the units of the first group for this function, in the order of that group's Units
		/// keys. FindPrimeLogDataUnit and GetPrimeLogdataUnitIndex rely on these positions.
		/// </summary>
		static public DataUnitsType[] UnitsFromDataType( LoggingFunctionEnum eLoggingFunction )
		{
			List<DataUnitsType> results = new List<DataUnitsType>();

			foreach( UnitGroup group in UnitGroups )
			{
				if( group.DataType == eLoggingFunction )
				{
					foreach( DataUnitsEnum unit in group.Units.Keys )
						results.Add( new DataUnitsType( unit ) );

					// Only one group per function is read. A later group with the same function
					// would never be listed.
					break;
				}
			}
			// Never null. A function with no group gives an empty array.
			return results.ToArray();
		}

		/// <summary>
		/// Get a short description for the selected units
		/// </summary>
		 static public string GetDescription( DataUnitsEnum eDataUnits )
		{
			// This is the abbreviated, localised form, which is the form SetDefaultUnits stores.
			return GetDescription( eDataUnits, true, false );
		}

		/// <summary>
		/// Return the description for DataUnits
		/// </summary>
		static public string GetDescription( DataUnitsEnum eDataUnits, bool bAbreviation )
		{
			return GetDescription( eDataUnits, bAbreviation, false );
		}

		/// <summary>
		/// Return the description for DataUnits
		/// </summary>
		static public string GetDescription( DataUnitsEnum eDataUnits, bool bAbreviation, bool bEnglishValue )
		{
			// Each case either returns the fixed English text, or looks up the resource key for
			// the unit with "Abr" added when bAbreviation is true.
			string sResult = "";
			string sAbr = "";
			
			// The suffix makes, for example, "srMetres" into "srMetresAbr" for the short form.
			if( bAbreviation ) sAbr = "Abr";
			switch( eDataUnits )
			{
				case DataUnitsEnum.LitresPerSecond:
					sResult = (bEnglishValue)?"l/s":resourceManager.GetString("srLitresPerSecond"+sAbr);
					break;
				case DataUnitsEnum.LitresPerHour:
					sResult = (bEnglishValue)?"l/h":resourceManager.GetString("srLitresPerHour"+sAbr);
					break;
				case DataUnitsEnum.CubicMetresPerSecond:
					sResult = (bEnglishValue)?"m3/s":resourceManager.GetString("srCubicMetresPerSecond"+sAbr);
					break;
				case DataUnitsEnum.CubicMetresPerHour:
					sResult = (bEnglishValue)?"m3/h":resourceManager.GetString("srCubicMetresPerHour"+sAbr);
					break;
				case DataUnitsEnum.Metres:
					sResult = (bEnglishValue)?"m":resourceManager.GetString("srMetres"+sAbr);
					break;
				case DataUnitsEnum.Bar:
					sResult = (bEnglishValue)?"Bar":resourceManager.GetString("srBar"+sAbr);
					break;
				case DataUnitsEnum.MilliMetres:
					sResult = (bEnglishValue)?"mm":resourceManager.GetString("srMillimetres"+sAbr);
					break;
				case DataUnitsEnum.MilliBar:
					sResult = (bEnglishValue)?"mBar":resourceManager.GetString("srMilliBar"+sAbr);
					break;
				case DataUnitsEnum.CubicMetres:
					sResult = (bEnglishValue)?"m3":resourceManager.GetString("srCubicMetres"+sAbr);
					break;
				case DataUnitsEnum.Litres:
					sResult = (bEnglishValue)?"litres":resourceManager.GetString("srLitres"+sAbr);
					break;
				case DataUnitsEnum.MilliGramsPerLitre:
					sResult = (bEnglishValue)?"mg/l":resourceManager.GetString("srMilligramsPerLitre"+sAbr);
					break;
				case DataUnitsEnum.Hazen:
					sResult = (bEnglishValue)?"Hazen":resourceManager.GetString("srHazen"+sAbr);
					break;
				case DataUnitsEnum.NTU:
					sResult = (bEnglishValue)?"NTU":resourceManager.GetString("srNTU"+sAbr);
					break;
				case DataUnitsEnum.DegreesCentigrade:
					sResult = (bEnglishValue)?"°C":resourceManager.GetString("srDegreesCentigrade"+sAbr);
					break;
				case DataUnitsEnum.DegreesFarenheit:
					sResult = (bEnglishValue)?"°F":resourceManager.GetString("srDegreesFarenheit"+sAbr);
					break;
				case DataUnitsEnum.DegreesKelvin:
					sResult = (bEnglishValue)?"°K":resourceManager.GetString("srDegreesKelvin"+sAbr);
					break;
				case DataUnitsEnum.MilliMetresPerHour:
					sResult = (bEnglishValue)?"mm/h":resourceManager.GetString("srMillimetresPerHour"+sAbr);
					break;
				case DataUnitsEnum.MilliMetresPerDay:
					sResult = (bEnglishValue)?"mm/day":resourceManager.GetString("srMillimetresPerDay"+sAbr);
					break;
				case DataUnitsEnum.MicroSiemens:
					sResult = (bEnglishValue)?"µS":resourceManager.GetString("srMicroSeimens"+sAbr);
					break;
				case DataUnitsEnum.MilliSiemens:
					sResult = (bEnglishValue)?"mS":resourceManager.GetString("srMilliSeimens"+sAbr);
					break;
				case DataUnitsEnum.Volts:
					sResult = (bEnglishValue)?"V":resourceManager.GetString("srVolts"+sAbr);
					break;
				case DataUnitsEnum.Unitless:
					sResult = (bEnglishValue)?"":resourceManager.GetString("srUnitless"+sAbr);
					break;
				case DataUnitsEnum.Centimetres:
					sResult = (bEnglishValue)?"cm":resourceManager.GetString("srCentimetres"+sAbr);
					break;
				case DataUnitsEnum.OnOff:
					sResult = (bEnglishValue)?"On/Off":resourceManager.GetString("srOnOff"+sAbr);
					break;
				case DataUnitsEnum.MilliAmps:
					sResult = (bEnglishValue)?"mA":resourceManager.GetString("srMilliAmps"+sAbr);
					break;
				case DataUnitsEnum.UnitsUSGallons:
					sResult = (bEnglishValue)?"US gal":resourceManager.GetString("srUSGallons"+sAbr);
					break;
				case DataUnitsEnum.UnitsUSMegaGallons:
					sResult = (bEnglishValue)?"US Mgal":resourceManager.GetString("srUSMegaGallons"+sAbr);
					break;
				case DataUnitsEnum.CubicFeet:
					sResult = (bEnglishValue)?"ft3":resourceManager.GetString("srCubicFeet"+sAbr);
					break;
				case DataUnitsEnum.CubicFeetPerDay:
					sResult = (bEnglishValue)?"ft3/day":resourceManager.GetString("srCubicFeetPerDay"+sAbr);
					break;
				case DataUnitsEnum.CubicFeetPerHour:
					sResult = (bEnglishValue)?"ft3/h":resourceManager.GetString("srCubicFeetPerHour"+sAbr);
					break;
				case DataUnitsEnum.CubicFeetPerMinute:
					sResult = (bEnglishValue)?"ft3/m":resourceManager.GetString("srCubicFeetPerMinute"+sAbr);
					break;
				case DataUnitsEnum.CubicFeetPerSecond:
					sResult = (bEnglishValue)?"ft3/s":resourceManager.GetString("srCubicFeetPerSecond"+sAbr);
					break;
				case DataUnitsEnum.UnitsUSGallonsPerDay:
					sResult = (bEnglishValue)?"US gal/day":resourceManager.GetString("srUSGallonsPerDay"+sAbr);
					break;
				case DataUnitsEnum.UnitsUSGallonsPerHour:
					sResult = (bEnglishValue)?"US gal/h":resourceManager.GetString("srUSGallonsPerHour"+sAbr);
					break;
				case DataUnitsEnum.UnitsUSGallonsPerMinute:
					sResult = (bEnglishValue)?"US gal/m":resourceManager.GetString("srUSGallonsPerMinute"+sAbr);
					break;
				case DataUnitsEnum.UnitsUSGallonsPerSecond:
					sResult = (bEnglishValue)?"US gal/s":resourceManager.GetString("srUSGallonsPerSecond"+sAbr);
					break;
				case DataUnitsEnum.UnitsUSMegaGallonsPerDay:
					sResult = (bEnglishValue)?"US Mgal/day":resourceManager.GetString("srUSMegaGallonsPerDay"+sAbr);
					break;
				case DataUnitsEnum.Feet:
					sResult = (bEnglishValue)?"ft":resourceManager.GetString("srFeet"+sAbr);
					break;
				case DataUnitsEnum.Inches:
					sResult = (bEnglishValue)?"in":resourceManager.GetString("srInches"+sAbr);
					break;
				case DataUnitsEnum.UnitsPoundsPerSquareInch:
					sResult = (bEnglishValue)?"PSI":resourceManager.GetString("srPoundsPerSquareInch"+sAbr);
					break;
				case DataUnitsEnum.MilliMetresPerSecond:
					sResult = (bEnglishValue)?"mm/s":resourceManager.GetString("srMillimetresPerSecond"+sAbr);
					break;
				case DataUnitsEnum.MetresPerSecond:
					sResult = (bEnglishValue)?"m/s":resourceManager.GetString("srMetresPerSecond"+sAbr);
					break;
				case DataUnitsEnum.FeetPerSecond:
					sResult = (bEnglishValue)?"ft/s":resourceManager.GetString("srFeetPerSecond"+sAbr);
					break;
				case DataUnitsEnum.InchesPerSecond:
					sResult = (bEnglishValue)?"in/s":resourceManager.GetString("srInchesPerSecond"+sAbr);
					break;
				case DataUnitsEnum.LitresPerMinute:
					sResult = (bEnglishValue)?"l/m":resourceManager.GetString("srLitresPerMinute"+sAbr);
					break;
				case DataUnitsEnum.UnitsMegaLitresPerDay:
					sResult = (bEnglishValue)?"MLD":resourceManager.GetString("srMegaLitresPerDay"+sAbr);
					break;
				case DataUnitsEnum.KilowattHour:
					sResult = (bEnglishValue)?"kWh":resourceManager.GetString("srKilowattHour"+sAbr);
					break;
				case DataUnitsEnum.Kilowatt:
					sResult = (bEnglishValue)?"kW":resourceManager.GetString("srKilowatt"+sAbr);
					break;
				case DataUnitsEnum.None:
					sResult = (bEnglishValue)?"None":resourceManager.GetString("srNone"+sAbr);
					break;
				default:
					// Unknown and any value not listed use "srUnknown" without the "Abr" suffix,
					// so the short and long forms are the same for them.
					sResult = (bEnglishValue)?"Unknown":resourceManager.GetString("srUnknown");
					break;
			}
		  // ResourceManager.GetString returns null for a missing key. In that case the enum name,
		  // such as "LitresPerSecond", is used instead.
		  if( sResult == null )
			  sResult = eDataUnits.ToString();
		  return sResult;
		}

		/// <summary>
		/// Parse a datum string, return enum
		/// </summary>
		static public DataUnitsEnum Parse( string strValue )
		{
			// Empty text is not accepted as Unitless here, so an empty string ends in
			// LoggedDataException unless a localised description matches it first.
			return Parse( strValue, false );
		}

		/// <summary>
		/// Parse a datum string, return enum
		/// </summary>
		static public DataUnitsEnum Parse( string strValue, bool bAllowUnitless )
		{
			// Matching is case-insensitive. Localised descriptions are tried first; the fixed
			// English and enum-name spellings are only tried when none match.
			DataUnitsEnum eResult = DataUnitsEnum.Unknown;

			DataUnitsEnum[] arUnits = (DataUnitsEnum[])Enum.GetValues(typeof(DataUnitsEnum));

			// Walks every integer from None up to, but not including, Unknown. It compares the
			// input to each value's abbreviated and then long localised description, and the first
			// match wins.
			for ( DataUnitsEnum i = DataUnitsEnum.None; i < DataUnitsEnum.Unknown; i++ )
			{
				DataUnitsType dataUnit = new DataUnitsType( i );
				string strUnit = dataUnit.ToString(false);
				string strAbrUnit = dataUnit.ToString(true);
				// A null strValue throws NullReferenceException here, before any matching.
				if ( strValue.ToUpper().Equals( strAbrUnit.ToUpper() ) )
				{
					eResult = i;
					break;
				}
				if (strValue.ToUpper().Equals( strUnit.ToUpper() ) )
				{
					eResult = i;
					break;
				}
			}
			// This fallback handles English abbreviations, enum names and alternative spellings.
			// For example, "Litres/Second" upper-cases to "LITRES/SECOND" and becomes
			// LitresPerSecond.
			if (eResult == DataUnitsEnum.Unknown)
			{
				switch (strValue.ToUpper())
				{
					case "LITRESPERSECOND":
					case "L/S":
					case "LITRES/SECOND":
						eResult = DataUnitsEnum.LitresPerSecond;
						break;
					case "L/H":
					case "LITRESPERHOUR":
					case "LITRES/HOUR":
						eResult = DataUnitsEnum.LitresPerHour;
						break;
					case "Mі/S": // Add 0xB3 to catch M's3/s
					case "MЈ/S": // 0x0A3 ...a variation
					case "M^3/S":
					case "M³/S":
					case "CUBICMETRESPERSECOND":
					case "M3/S":
						eResult = DataUnitsEnum.CubicMetresPerSecond;
						break;
					case "Mі/H": // Add 0xB3 to catch M's3/s
					case "MЈ/H": // 0x0A3 ...a variation
					case "M^3/H":
					case "M³/H":
					case "CUBICMETRESPERHOUR":
					case "M3/H":
						eResult = DataUnitsEnum.CubicMetresPerHour;
						break;
					case "M":
					case "METRES":
						eResult = DataUnitsEnum.Metres;
						break;
					case "BAR":
						eResult = DataUnitsEnum.Bar;
						break;
					case "MM":
					case "MILLIMETRES":
						eResult = DataUnitsEnum.MilliMetres;
						break;
					case "MBAR":
					case "MILLIBAR":
						eResult = DataUnitsEnum.MilliBar;
						break;
					case "M³":
					case "M^3":
					case "M3":
					case "Mі":
					case "MЈ":
					case "CUBICMETRES":
					case "CUBIC METRES":
						eResult = DataUnitsEnum.CubicMetres;
						break;
					case "LITRES":
						eResult = DataUnitsEnum.Litres;
						break;
					case "MG/L":
					case "MILLIGRAMSPERLITRE":
						eResult = DataUnitsEnum.MilliGramsPerLitre;
						break;
					case "HAZEN":
						eResult = DataUnitsEnum.Hazen;
						break;
					case "NTU":
						eResult = DataUnitsEnum.NTU;
						break;
					case "DEG.C":
					case "DEGREESCENTIGRADE":
					case "°C":
						eResult = DataUnitsEnum.DegreesCentigrade;
						break;
					case "DEG.F":
					case "DEGREESFARENHEIT":
					case "°F":
						eResult = DataUnitsEnum.DegreesFarenheit;
						break;
					case "DEG.K":
					case "DEGREESKELVIN":
					case "°K":
						eResult = DataUnitsEnum.DegreesKelvin;
						break;
					case "MM/H":
					case "MILLIMETRESPERHOUR":
					case "MM/HOUR":
						eResult = DataUnitsEnum.MilliMetresPerHour;
						break;
					case "MM/DAY":
					case "MILLIMETRESPERDAY":
						eResult = DataUnitsEnum.MilliMetresPerDay;
						break;
					case "µS":
					case "MICROSIEMENS":
						eResult = DataUnitsEnum.MicroSiemens;
						break;
					case "MS":
					case "MILLISIEMENS":
						eResult = DataUnitsEnum.MilliSiemens;
						break;
					case "V":
					case "VOLTS":
						eResult = DataUnitsEnum.Volts;
						break;
					case "UNITLESS":
						eResult = DataUnitsEnum.Unitless;
						break;
					// Only when the caller allows it does an empty string become Unitless.
					// Otherwise it stays Unknown and is rejected below.
					case "":
						if (!bAllowUnitless)
							eResult = DataUnitsEnum.Unknown;
						else
							eResult = DataUnitsEnum.Unitless;
						break;
					case "CM":
					case "CENTIMETRES":
						eResult = DataUnitsEnum.Centimetres;
						break;
					case "ONOFF":
						eResult = DataUnitsEnum.OnOff;
						break;
					case "US GAL":
					case "UNITSUSGALLONS":
						eResult = DataUnitsEnum.UnitsUSGallons;
						break;
					case "US MGAL":
					case "UNITSUSMEGAGALLONS":
						eResult = DataUnitsEnum.UnitsUSMegaGallons;
						break;
					case "FT3": // ft^3
					case "FTі":
					case "FT³":
					case "CUBICFEET":
					case "FT^3":
						eResult = DataUnitsEnum.CubicFeet;
						break;
					case "FT3/DAY":
					case "FT³/DAY":
					case "FT³/D":
					case "CUBICFEETPERDAY":
					case "FT3/D":
						eResult = DataUnitsEnum.CubicFeetPerDay;
						break;
					case "FT3/H": 
					case "CUBICFEETPERHOUR":
					case "FT³/H":
						eResult = DataUnitsEnum.CubicFeetPerHour;
						break;
					case "FT3/M": 
					case "CUBICFEETPERMINUTE":
					case "FT³/M":
						eResult = DataUnitsEnum.CubicFeetPerMinute;
						break;
					case "FT3/S": // ft^3
					case "CUBICFEETPERSECOND":
					case "FT³/S":
						eResult = DataUnitsEnum.CubicFeetPerSecond;
						break;
					case "US GAL/DAY":
					case "UNITSUSGALLONSPERDAY":
					case "US GAL/D":
						eResult = DataUnitsEnum.UnitsUSGallonsPerDay;
						break;
					case "UNITSUSGALLONSPERHOUR":
					case "US GAL/H":
						eResult = DataUnitsEnum.UnitsUSGallonsPerHour;
						break;
					case "UNITSUSGALLONSPERMINUTE":
					case "US GAL/M":
						eResult = DataUnitsEnum.UnitsUSGallonsPerMinute;
						break;
					case "UNITSUSGALLONSPERSECOND":
					case "US GAL/S":
						eResult = DataUnitsEnum.UnitsUSGallonsPerSecond;
						break;
					case "US MGAL/DAY":
					case "UNITSUSMEGAGALLONSPERDAY":
					case "US MGAL/D":
						eResult = DataUnitsEnum.UnitsUSMegaGallonsPerDay;
						break;
					case "FEET":
					case "FT":
						eResult = DataUnitsEnum.Feet;
						break;
					case "INCHES":
					case "IN":
						eResult = DataUnitsEnum.Inches;
						break;
					case "UNITSPOUNDSPERSQUAREINCH":
					case "PSI":
						eResult = DataUnitsEnum.UnitsPoundsPerSquareInch;
						break;
					case "MILLIMETRESPERSECOND":
					case "MM/S":
						eResult = DataUnitsEnum.MilliMetresPerSecond;
						break;
					case "METRESPERSECOND":
					case "M/S":
						eResult = DataUnitsEnum.MetresPerSecond;
						break;
					case "FEETPERSECOND":
					case "FT/S":
						eResult = DataUnitsEnum.FeetPerSecond;
						break;
					case "INCHESPERSECOND":
					case "IN/S":
						eResult = DataUnitsEnum.InchesPerSecond;
						break;
					case "LITRESPERMINUTE":
					case "L/M":
						eResult = DataUnitsEnum.LitresPerMinute;
						break;
					case "MLD":
					case "UNITSMEGALITRESPERDAY":
					case "ML/D":
						eResult = DataUnitsEnum.UnitsMegaLitresPerDay;
						break;
					case "KWH":
					case "KW·H":
					case "KILOWATTHOUR":
						eResult = DataUnitsEnum.KilowattHour;
						break;
					case "KW":
					case "KILOWATT":
						eResult = DataUnitsEnum.Kilowatt;
						break;
					case "NONE":
						eResult = DataUnitsEnum.None;
						break;
					default:
						eResult = DataUnitsEnum.Unknown;
						break;
				}
			}

			// Every unrecognised input throws, so a successful Parse never returns Unknown.
			if( eResult == DataUnitsEnum.Unknown )
				throw new LoggedDataException( "Unknown data units (" + strValue + ")" );
			return eResult;
		}

		/// <summary>
		/// Return the convertable units.
		/// </summary>
		public static string[] GetConvertableUnitsDescriptionList( LoggingFunctionEnum eLoggingFunction, bool bAbreviation )
		{
			// The default units found here are passed on but do not change which units are listed.
			DataUnitsEnum dataUnitsEnum =  LoggingFunctionType.GetDefaultUnits( eLoggingFunction );
			DataUnitsType[] results = GetConvertableUnits( eLoggingFunction, dataUnitsEnum );
			// Each entry lines up by position with UnitsFromDataType for the same function.
			string[] strResults = new string[ results.Length ];
			for( int i = 0; i < results.Length; i++ )
			{
				strResults[i] = results[i].ToString( bAbreviation );
			}
			return strResults;
		}

		/// <summary>
		/// Get the the dataunit specified.
		/// </summary>
		public static DataUnitsType FindPrimeLogDataUnit( LoggingFunctionEnum eLoggingFunction , int a_intIndex )
		{
			// Picks a unit by its position in the function's group listing.
			DataUnitsEnum dataUnitsEnum = LoggingFunctionType.GetDefaultUnits( eLoggingFunction);
			DataUnitsType[] results = GetConvertableUnits( eLoggingFunction, dataUnitsEnum );
			// The array is never null. An index past its end, including any index for a function
			// with no group, throws IndexOutOfRangeException.
			if ( results != null )
				return results[ a_intIndex ];
			else
				return null;
		}

		/// <summary>
		/// Get the base datatype for the specified logging function.
		/// </summary>
		public static DataUnitsType GetPrimeLogBaseUnits( LoggingFunctionEnum eLoggingFunction )
		{
			// Position 0 is the first key of the function's group.
			return FindPrimeLogDataUnit( eLoggingFunction , 0 );
		}

		public static DataUnitsType GetPrimeLogDefaultUnits( LoggingFunctionEnum eLoggingFunction )
		{
			// In the ADS build, Flow and Pressure default to position 4 and Volume to position 3
			// of their group listing. Every other case uses position 0.
			if ( Valmebex.Utilities.ADSUtilities.IsADSVersion() )
			{
				switch( eLoggingFunction )
				{
					case LoggingFunctionEnum.Flow:
					case LoggingFunctionEnum.Pressure:
						return FindPrimeLogDataUnit( eLoggingFunction , 4 );
					case LoggingFunctionEnum.Volume:
						return FindPrimeLogDataUnit( eLoggingFunction , 3 );
					default:
						return GetPrimeLogBaseUnits( eLoggingFunction );
				}
			}			
			// standard code
			return GetPrimeLogBaseUnits( eLoggingFunction );
		}

		/// <summary>
		/// Return this's index for the function.
		/// </summary>
		public int GetPrimeLogdataUnitIndex( LoggingFunctionEnum eLoggingFunction )
		{
			// Lists the units for the given function, not for this unit's own group, so a unit
			// outside that function is simply not found.
			DataUnitsType[] results = this.GetConvertableUnits( eLoggingFunction );
			if ( results != null )
			{
				for ( int i = 0; i < results.Length; i++ )
				{
					if ( results[ i ].DataUnitsEnum == this.DataUnitsEnum )
						return i;
				}
			}
			// Not found and first position both give 0, so a caller cannot tell them apart from
			// the return value.
			return 0;
		}

		/// <summary>
		/// Converts the first a_intValues entries in place and returns that count. If the count is
		/// larger than the array, IndexOutOfRangeException is thrown partway through.
		/// </summary>
		public static int ConvertPrimeLogDataUnits( ref double[] a_dblValue, int a_intValues, DataUnitsType a_objUnitFrom, DataUnitsType a_objUnitTo )
		{
			for( int x = 0; x < a_intValues; x++ )
			{
				// The wrappers become enums through the implicit operator, and the double overload
				// is used. Any value that cannot be converted is stored as NO_VALUE rather than
				// stopping the loop.
				a_dblValue[x] = DataUnitsType.ConvertUnits( a_dblValue[x], a_objUnitFrom, a_objUnitTo );
			}
			return a_intValues;
		}

		/// <summary>
		/// Overloaded output operator for enum type
		/// </summary>
		static public implicit operator DataUnitsEnum( DataUnitsType value )
		{
			// A null wrapper throws NullReferenceException here.
			return value.m_eDataUnitsType;
		}

		/// <summary>
		/// Overloaded input operator for enum type
		/// </summary>
		static public implicit operator DataUnitsType( DataUnitsEnum value )
		{
			// Every conversion from an enum creates a new wrapper. Identity comparison therefore
			// never matches, while Equals does.
			return new DataUnitsType( value );
		}

		/// <summary>
		/// Returns the short type description
		/// </summary>
		public override string ToString()
		{
			// The short form is localised, which is what ShortDescription and the exception
			// messages show.
			return this.ToString( true, false );
		}
		/// <summary>
		/// Returns the type description
		/// </summary>
		public string ToString( bool bAbreviation )
		{
			return ToString( bAbreviation, false );
		}
		/// <summary>
		/// Returns the type description
		/// </summary>
		public string ToString( bool bAbreviation, bool bEnglishValue )
		{
			// All ToString overloads end here, so they give the same text as the static
			// GetDescription for the same flags.
			return GetDescription( m_eDataUnitsType, bAbreviation, bEnglishValue );
		}

		public override bool Equals(object obj)
		{
			// Two wrappers are equal when they hold the same enum value, even if they are separate
			// objects.
			if ( obj is DataUnitsType )
			{
				return ((DataUnitsType)obj).DataUnitsEnum.Equals( this.DataUnitsEnum );
			}
			else
			{
				// Anything else, including a bare DataUnitsEnum, falls to object reference
				// equality and so compares unequal.
				return base.Equals (obj);
			}
		}
		/// <summary>
		/// Hashes the enum alone, which matches Equals for wrappers holding the same value.
		/// </summary>
		public override int GetHashCode()
		{
			return m_eDataUnitsType.GetHashCode ();
		}
		#region IComparable Members

		/// <summary>
		/// Orders by the enum's integer value. For example, a unit with value 3 sorts after one
		/// with value 1.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is DataUnitsType)
			{
				DataUnitsType dt = obj as DataUnitsType;
				if (this.DataUnitsEnum == dt.DataUnitsEnum)
				{
					return 0;
				}
				else if ((int)this.DataUnitsEnum > (int)dt.DataUnitsEnum)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
			// Null and objects that are not DataUnitsType compare as equal (0) instead of
			// throwing.
			return 0;
		}

		#endregion
	}
}
