namespace DalleRex.CommonData
{
	/// <summary>
	/// One logging function of a site: what it logs, in which units, and how its readings are
	/// reduced (average, totals …).
	/// </summary>
	public class LoggingFunction
	{
		/// <summary>
		/// Marker value for a missing reading.
		/// </summary>
		public const double NO_VALUE = -9999.99;

		private readonly LoggingFunctionType m_Type;
		private readonly DataUnitsEnum m_eDataUnits;
		private readonly ReadingsTypeEnum m_eReadingsType;

		public LoggingFunction(LoggingFunctionType type, DataUnitsEnum dataUnits, ReadingsTypeEnum readingsType)
		{
			m_Type = type;
			m_eDataUnits = dataUnits;
			m_eReadingsType = readingsType;
		}

		public LoggingFunctionType Type
		{
			get { return m_Type; }
		}

		public DataUnitsEnum DataUnits
		{
			get { return m_eDataUnits; }
		}

		/// <summary>
		/// True when the readings are a running total.
		/// </summary>
		public bool IsCumulative()
		{
			return m_eReadingsType == ReadingsTypeEnum.CumulativeTotal;
		}
	}
}
