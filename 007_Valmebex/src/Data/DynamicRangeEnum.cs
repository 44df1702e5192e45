namespace Valmebex.Data
{
    /// <summary>
    /// The period a data view shows; stored by number with the view. None is a view without one.
    /// </summary>
    public enum DynamicRangeEnum
    {
        None = 0,
        LastHour = 1,
        Last24Hours = 2,
        Last3Days = 3,
        LastWeek = 4,
        Last2Weeks = 5,
        LastMonth = 6,
        Custom = 7,
        UseCustomDateRange = Custom,
    }
}
