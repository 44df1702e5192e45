/*
 * Pairs one timestamp with the nullable readings recorded at that time.
 */
using System;

namespace Xap.Application
{
  public class TimeValue
  {
    public DateTime Timestamp { get; set; }

    public double?[] Values { get; set; }
  }
}
