/*
 * One decoded event: a TimeSpan offset and a state, which DeltaFile sets to 0 or 1.
 */
using System;

namespace Xap.Foundation
{
  public class EventStamp
  {
    public TimeSpan Time { get; private set; }
    public Int32 EventState { get; private set; }

    public EventStamp(TimeSpan a_time, Int32 a_eventState)
    {
      Time = a_time;
      EventState = a_eventState;
    }
  }
}
