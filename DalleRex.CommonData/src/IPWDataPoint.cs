/*
 * Shared vocabulary for the data layer: enums for event kinds and states, units, reading intervals
 * and tree object types, plus the interfaces through which remote data points and the database
 * exchange data. A RemotePWObject does not hold its own data. It asks an IRemoteCallback, passing
 * itself and a DataTypes value, and gets back a single object, an ArrayList, or whether such data
 * exists. On the storage side, clients register with an IRemoteDatabaseServer, which saves site
 * XML, logged data and event data keyed by a string id.
 */
#region Using Directives
using System;
using System.Collections;
using System.Xml;
#endregion

namespace DalleRex.CommonData
{
	#region Enums
	/// <summary>
	/// RemotePWObject keeps Unknown here unless it is built with the constructor that takes an
	/// event block type.
	/// </summary>
	public enum EventDataBlockTypes
	{
		Generic,		
		RainGauge,
		Pump,		
		Overflow,
		All,
		Unknown
	}
	/// <summary>
	/// Selects which kind of data an IRemoteCallback call asks for, so one callback method can
	/// serve several data kinds.
	/// </summary>
	public enum DataTypes
	{	
		GeneralEvents, 
		AllEvents,
		LogData,
		Overflow,
		RainGauge,
		Pump,
		DailyStatistics,
		Site
	}

	public enum SystemEventState
	{
		CVRAlarm,
		DialOutFailure,
		DailIn,
		LoggerReprogrammed,
		DataRead,
		DataClear,
		ResetEvent,
		OutputActivated,
		OutputDeactivated,
		HardwareFailure,
		SoftwareFailure,
		BatteryFailure,
		SensorFault,
		TimeChanged,
		NewTime,
		AuxBatteryPowerFailMode,
		AuxPowerRestored,
		AlarmDialOut,
		ScheduledDialOut,
		LowBattery,
		LowCredit,
		DoorOpen,
		ExtPower,
		CableCut,
		CommissioningModeON,
		LoggerReadBack,
		LoggerProgrammed,
		GeneralAlarm,
		Unknown,
		Message,	// New event for generic F32 loggers / Sentry 4 for SMS handling
		SignalStrength // New event for SG4
	}
	public enum ChangeOfStateEventState
	{
		ZeroLowLevel, OneHighLevel, Unknown
	}
    public enum ThresholdEventState
    {
        BelowLowThreshold, OK, AboveHighThreshold, Unknown
    }
    public enum DataLoggingEventState
    {
        BufferFull, BufferOverwrite, AlternateLoggingActivated, AlternateLoggingDeactivated, HostPointersInvalid, Unknown
    }
	
	/// <summary>
	/// Each named member holds its own bit, so values can be combined and tested by masking: Site |
	/// EventData is 32 | 256 = 288, and 288 &amp; Site is nonzero. Unknown is zero, so masking with
	/// it always gives zero and cannot mark part of a combined value.
	/// </summary>
	[Flags] // The constants are power of 2's, ...
	public enum ObjectType
	{
		Unknown  = 0,		 // 0000 0000 0000
		RootView = 1,        // 0000 0000 0001
		GroupView= 1<<1,     // 0000 0000 0010
		Root     = 1<<2,     // 0000 0000 0100
		Group    = 1<<3,     // 0000 0000 1000
		SubGroup = 1<<4,     // 0000 0001 0000
		Site     = 1<<5,     // 0000 0010 0000
		LoggedData=1<<6,     // 0000 0100 0000
		SetupData=1<<7,      // 0000 1000 0000
		EventData=1<<8,      // 0001 0000 0000
		SignalTest=1<<9      // 0010 0000 0000
	}

	public enum EventType
	{
		DataLogging,
		Threshold,
		ChangeOfState,
		System,
		Noise,
		Alarm,
		GeneralAlarm,
		Unknown
	}
	public enum TransducerType
	{
		Accelerometer,
		Hydrophone,
		Unknown
	}
	public enum EventSetupType
	{
		NotSet,
		GreaterThanThreshold,
		LowerThanThreshold,
		OutsideThresholds,
		InsideThresholds,
		VolumeActivated,
		DigitalLow,
		DigitalHigh,
		DigitalBoth
	}

	/// <summary>
	/// Values are lengths in seconds, e.g. ri1hour = 60 × 60 = 3600. Months count as 28 days
	/// (2419200 = 28 × 86400) and the year as 365 days. riUnknown is -1 so it stays distinct from
	/// riNone at 0.
	/// </summary>
	public enum ReadingIntervalEnum
	{
		riUnknown = -1,
		riNone = 0,	// riNONE
		ri1sec = 1,
		ri2sec = 2,
		ri3sec = 3,
		ri4sec = 4,
		ri5sec = 5,
		ri10sec = 10,
		ri15sec = 15,
		ri20sec = 20,
		ri30sec = 30,
		ri1min = 60,
		ri2min = 120,
		ri3min = 180,
		ri4min = 240,
		ri5min = 300,
		ri6min = 360,
		ri10min = 600,
		ri15min = 900,
		ri20min = 1200,
		ri30min = 1800,
		ri1hour = 3600,
		ri2hour = 7200,
		ri3hour = 10800,
		ri4hour = 14400,
		ri6hour = 21600,
		ri12hour = 43200,
		ri24hour = 86400,
		ri1week = 604800,
		ri1Month = 2419200,
		ri2Months = 4838400,
		ri3Months = 7257600,
		ri6Months = 14515200,
		ri1Year = 31536000
	}

	#region Units Helpers
	internal delegate decimal UnitConversionDelegate(decimal input);

	#endregion

	/// <summary>
	/// Members take consecutive numbers from 0 through UnitsUSGallons at 26.
	/// UnitsPoundsPerSquareInch is set to 29, so 27 and 28 have no name, and every later member
	/// counts on from 29, ending with Unknown at 51.
	/// </summary>
	public enum DataUnitsEnum
	{
		None,					// 0
		LitresPerSecond,		// 1
		LitresPerHour,			// 2		// l per hour
		CubicMetresPerHour,		// 3
		Metres,					// 4
		Bar,					// 5
		MilliMetres,			// 6
		MilliBar,				// 7
		CubicMetres,			// 8
		Litres,					// 9
		MilliGramsPerLitre,		// 10
		Hazen,					// 11			
		NTU,					// 12	
		DegreesCentigrade,		// 13
		DegreesFarenheit,		// 14
		DegreesKelvin,			// 15
		MilliMetresPerHour,		// 16
		MilliMetresPerDay,		// 17
		MicroSiemens,			// 18
		MilliSiemens,			// 19
		Volts,					// 20
		CubicMetresPerSecond,	// 21		// m3/s
		UnitsMegaLitresPerDay,	// 22		// ML per day
		UnitsUSGallonsPerMinute,// 23		// USgal / Min			// US Gallon
		UnitsUSGallonsPerHour, 	// 24		// USgal / Hr		
		UnitsUSMegaGallonsPerDay,// 25		// USMgal / d		
		UnitsUSGallons,			// 26		//
		UnitsPoundsPerSquareInch = 29,	// 29		//
		Unitless,				//30
		Centimetres,			// 31
		OnOff,					// 32
		MilliAmps,				// 33
		UnitsUSGallonsPerSecond, //34
		UnitsUSGallonsPerDay,	//35
		CubicFeetPerSecond,		//36
		CubicFeetPerMinute,		//37
		CubicFeetPerHour,		//38
		CubicFeetPerDay,		//39
		CubicFeet,				//40
		UnitsUSMegaGallons,		//41
		Feet,					//42
		Inches,					//43
		MilliMetresPerSecond,	//44
		MetresPerSecond,		//45
		FeetPerSecond,			//46
		InchesPerSecond,		//47
		LitresPerMinute,		//48
		KilowattHour,			//49
		Kilowatt,				//50
		Unknown					//51
	}

	public enum ReadingsTypeEnum
	{
		Average,
		Min,
		Max,
		PeriodTotal,
		CumulativeTotal,
		Comparison,
		Unknown
	}

	public enum MessageFailReason
	{
		NotConnected,
		NotAvaliable
	}

	public enum enActivityMessage
	{
		AutoDialing,
		Dialing,
		ManualDialing,
		Connect,
		Success,
		Read,
		Error,
		Normal,
		Start,
		Finished
	}
	#endregion 

	#region Interfaces
	/// <summary>
	/// RemotePWObject forwards its Data, DataCollection and ContainsData calls here with itself as
	/// rpw, so the implementer decides where each data kind comes from.
	/// </summary>
	public interface IRemoteCallback
	{
		bool ContainsData(RemotePWObject rpw, DataTypes type);
		object GetData(RemotePWObject rpw, DataTypes dataTypeRequired);
		ArrayList GetDataCollection(RemotePWObject rpw, DataTypes dataTypeRequired);
	}

	public interface IRemoteDatabaseClient
	{
		string LoggerFamily { get; }
		bool Program(XmlDocument doc, bool programLocal);
		bool Readback(XmlDocument doc, bool programLocal);
	}

	public interface IRemoteDatabaseServer
	{
		void Register(IRemoteDatabaseClient client);
		bool SaveSite(XmlDocument doc);
		bool SaveLogData(string id, LoggingFunction logData);
		bool SaveEventData(string id, EventData evtData);
		bool SiteExists(string id);
		void SendSMS(string msg, string phoneNumber);
	}

	public interface ISaveableData
	{
		string SiteName { get; set; }
		string FullDescription { get; }
		Type Type { get; }
	}
	#endregion

	#region  Delegate
	/// <summary>
	/// Handlers return a bool, so whoever raises the event can read a result back from the handler.
	/// </summary>
	public delegate bool GapsEventHandler(object obj, GapsEventArgs args);
	#endregion
}
