namespace Valmebex.Data
{
    /// <summary>
    /// How the readings of a logging function were formed. Where several names mean the same
    /// kind they share one value: the plain logged reading is Average.
    /// </summary>
    public enum ReadingsTypeEnum
    {
        Average = 0,
        Normalised = Average,
        Instantaneous = Average,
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
    }
}
