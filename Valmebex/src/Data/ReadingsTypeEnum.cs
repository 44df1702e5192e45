namespace Valmebex.Data
{
    /// <summary>
    /// How the readings of a logging function were formed. Where several names mean the same
    /// kind they share one value: the logged interval reading (from SMS or a logger's files) is
    /// Average, so both land in one function and show as Average.
    /// </summary>
    public enum ReadingsTypeEnum
    {
        Average = 0,
        Normalised = Average,
        Clear = Average,
        Min = 1,
        Max = 2,
        PeriodTotal = 3,
        DailyTotal = PeriodTotal,
        CumulativeTotal = 4,
        Total = CumulativeTotal,
        Comparison = 5,
        Comparision = Comparison,
        Unknown = 6,
        Instantaneous = 7,
    }
}
