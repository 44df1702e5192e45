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
        // The analogue channels' default type.
        Average = Pressure,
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
        // The digital channels' type (the totaliser units list it).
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
    }
}
