namespace Valmebex.Data
{
    /// <summary>
    /// What a channel measures. The numbers are stored in the database and sent by the loggers,
    /// so keep them and add new types at the end; zero is no type. Where several names mean the
    /// same type they share one value.
    /// </summary>
    public enum DataTypeEnum
    {
        Unknown = 0,
        Flow = 1,
        FlowRate = Flow,
        Pressure = 2,
        // Settings' default analogue type: the settings page takes one of its units at once, so
        // it must have some; it takes Pressure's.
        AccumulatedSeconds = Pressure,
        Depth = 3,
        Volume = 4,
        Chlorine = 5,
        Colour = 6,
        Turbidity = 7,
        Temperature = 8,
        Rainfall = 9,
        REDOX = 10,
        pH = 11,
        DissolvedOxygen = 12,
        Conductivity = 13,
        Height = 14,
        Velocity = 15,
        UVEnergy = 16,
        UVIntensity = 17,
        FlowMeter = 18,
        // Settings' only digital type: a digital channel counts a flow meter (SMSParser), and the
        // settings page needs the totaliser units, which list FlowMeter, for it.
        NoSensor = FlowMeter,
        Totals = 19,
        Pulse = 20,
        Event = 21,
        SignedInt = 22,
        UnsignedInt = 23,
        SignedPressure = 24,
        WATERLEVEL = 25,
        PipeDiameter = 26,
        AnaOutput = 27,
        DigOutput = 28,
        // The analogue channels' default type; CanSMSMessagesCompress pairs it with mGy/h.
        Average = 29,
    }
}
