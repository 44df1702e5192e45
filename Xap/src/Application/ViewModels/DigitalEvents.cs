namespace Xap.Application.ViewModels
{
    /// <summary>
    /// The event settings of a digital input, as read from its sensor type field.
    /// </summary>
    public static class DigitalEvents
    {
        /// <summary>
        /// No edge is logged as an event: the input counts cumulatively.
        /// </summary>
        public const Valmebex.Data.EventType Cumulative = Valmebex.Data.EventType.None;
    }
}
