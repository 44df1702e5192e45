namespace Valmebex.Data
{
    /// <summary>
    /// The period a data view shows; stored by number with the view. None is a view without one;
    /// it shows its own dates, as a custom range does.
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
        Custom = None,
        UseCustomDateRange = Custom,
    }
}
