namespace Xap.Foundation
{
    /// <summary>
    /// Represents the type of a channel.
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Channel is digital.
        /// </summary>
        Digital         =   0x00,
        /// <summary>
        /// Channel is analogue.
        /// </summary>
        Analogue        =   0x40,
        /// <summary>
        /// Channel is serial.
        /// </summary>
        Serial          =   0x80,
    }

    /// <summary>
    /// A container for storing all the types of capabilities each analogue channel can have.
    /// </summary>
    [System.Flags]
    public enum AnalogueChannelCapability : int
    {
        /// <summary>
        /// Internal pressure can be read
        /// </summary>
        InternalPressure =   0x50,
        /// <summary>
        /// Current can be read
        /// </summary>
        Current          =   0x04,
        /// <summary>
        /// Voltage can be read
        /// </summary>
        Voltage          =   0x02,
        /// <summary>
        /// Millivolts can be read
        /// </summary>
        MilliVolt        =   0x01,
        /// <summary>
        /// none can be read
        /// </summary>
        None             =   0xff
    }
}
