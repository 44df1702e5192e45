using System;

namespace Valmebex.Data
{
    /// <summary>
    /// The edges of a digital input that count as events.
    /// </summary>
    [Flags]
    public enum EventType
    {
        None = 0,
        RisingEdge = 1,
        FallingEdge = 2,
        RisingFalling = RisingEdge | FallingEdge,
        // Kinds of event channel a logger reports in its event configuration (Xap DigitalChannel).
        LEVEL = 4,
        PARTICLE = 8,
        DIGITAL_INPUT = 16,
    }
}
