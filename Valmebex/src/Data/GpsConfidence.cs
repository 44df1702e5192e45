namespace Valmebex.Data
{
    /// <summary>
    /// How far a position fix can be trusted; zero is no fix.
    /// </summary>
    public enum GpsConfidence
    {
        None = 0,
        Low = 1,
        High = 2,
    }
}
