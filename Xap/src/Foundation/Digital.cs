using System;
using System.Linq.Expressions;

using Xap.Foundation.Commands;


namespace Xap.Foundation
{
    /// <summary>
    /// Defines the marker edges for a <see cref="DigitalSensorType"/> that allows for setting the logging mode.
    /// </summary>
    [Flags]
    public enum DigitalEventType
    {
        /// <summary>
        /// No special feature.
        /// </summary>
        None = 0,
        /// <summary>
        /// Daily marker on the rising edge last hour cumulation.
        /// </summary>
        RisingEdgeA = 0x01,
        /// <summary>
        /// Daily marker on the falling edge last hour cumulation.
        /// </summary>
        FallingEdgeA = 0x02,
        /// <summary>
        /// Daily marker on both edges last hour cumulation.
        /// </summary>
        RisingFallingA = 0x03,
        /// <summary>
        /// Rising edge on B.
        /// </summary>
        RisingEdgeB = 0x04,
        /// <summary>
        /// Rising and falling edge on B.
        /// </summary>
        RisingFallingB = 0x0C,
        /// <summary>
        /// Falling edge on B.
        /// </summary>
        FallingEdgeB = 0x08

    }

    /// <summary>
    /// Defines the configuration of two inputs on a logger.
    /// </summary>
    public enum DigitalSensorType : byte
    {
        /// <summary>
        /// No sensor recognized.
        /// </summary>
        None = 0,
        /// <summary>
        /// A is on pin 1, ground is on pin 4.
        /// </summary>
        ForwardA = 1,
        /// <summary>
        /// A is on pin 1, B edges are on pin 2, ground is on pin 4.
        /// </summary>
        ForwardAForwardB = 2,
        /// <summary>
        /// A is on pin 1, B edges are on pin 2, B direction is on pin 3, ground is on pin 4.
        /// </summary>
        ForwardAReverseB = 3,
        /// <summary>
        /// A and B edge events are on pin 1, B direction is on pin 3, ground is on pin 4.
        /// </summary>
        BothAReverseB = 4,
        /// <summary>
        /// A pulses are on pin 1, B direction is on pin 3, ground is on pin 4.
        /// </summary>
        PulsesADirectionB = 5,
        /// <summary>
        /// A pulses are on pin 1, B, active low enabling pulses, is on pin 3, ground is on pin 4.
        /// </summary>
        PulsesAInverseB = 6,
        /// <summary>
        /// A wet/dry sensor on A; the last type that may log events, and on A only.
        /// </summary>
        WET_DRY_TYPE = 7,
    }

    /// <summary>
    /// Describes the type of events logged by an flow sensor.
    /// </summary>
    [Flags]
    public enum EventType
    {
        /// <summary>
        /// No special feature.
        /// </summary>
        None = 0,
        /// <summary>
        /// Event on the rising edge.
        /// </summary>
        RisingEdge = 1,
        /// <summary>
        /// Event on the falling edge.
        /// </summary>
        FallingEdge = 2,
        /// <summary>
        /// Event on both edges.
        /// </summary>
        RisingFalling = 3,
    }

    /// <summary>
    /// Derived is 0, so a default value means derived. ChangeOfStateIndependant and
    /// ChangeOfStateSystem share the same description but have the distinct values 2 and 3.
    /// </summary>
    public enum ExtendedEventSensorType
    {
        /// <summary>
        /// Derived sensor type.
        /// </summary>
        Derived = 0,
        /// <summary>
        /// Normal event data combined with an additional value at each event.
        /// </summary>
        CumulativePerEvent = 1,
        /// <summary>
        /// Normal event data combined with an additional value when a change of state occurs.
        /// </summary>
        ChangeOfStateIndependant = 2,
        /// <summary>
        /// Normal event data combined with an additional value when a change of state occurs.
        /// </summary>
        ChangeOfStateSystem = 3
    }

    /// <summary>
    /// Defines what type of sensor a logger has connected.
    /// </summary>
    public enum FlowSensor
    {
        /// <summary>
        /// Pressure and unidirectional flow are both enabled, and hardware calculations are available for velocity and level calculations.
        /// </summary>
        Unidirectional,
        /// <summary>
        /// Pressure and bidirectional flow are both enabled, and hardware calculations for velocity and level are not available.
        /// </summary>
        Bidirectional,
        /// <summary>
        /// Device events are logged instead of pressure and flow.
        /// </summary>
        EventLogging        // must always be the last in the enumeration
    }
}
