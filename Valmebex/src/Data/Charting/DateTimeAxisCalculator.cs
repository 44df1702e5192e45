namespace Valmebex.Data.Charting
{
    /// <summary>
    /// The date axis provider that ChartDataSeriesViewModel's older constructor takes; no caller uses
    /// any of its members.
    /// </summary>
    public class DateTimeAxisCalculator
    {
    }
}
