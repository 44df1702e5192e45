/*
 * Holds one decoded data block: its header, its float values in arrival order and an optional
 * footer. DeltaFile fills Values and parses the footer, whose Parsed event sets HasFooter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xap.Foundation
{
  public class DeltaDataBlock : DeltaBlock
  {
    public bool HasFooter { get; private set; }
    public override DateTime StartTime
    {
      get
      {
        DateTime dt = new DateTime(m_blockHeader.Date.Year, m_blockHeader.Date.Month, m_blockHeader.Date.Day);
        dt = dt.Add((m_blockHeader as DataBlockHeader).Time.TimeOfDay);
        // StartTime is one interval after the header time; e.g. 12:00:00 with a 15-minute interval
        // gives 12:15:00.
        dt = dt.Add((m_blockHeader as DataBlockHeader).Interval.ToTimeSpan());
        return dt;
      }
    }
    public DateTime EndTime
    {
      get
      {
        // Adds one interval per value, so four values counted from 12:15:00 end at 13:15:00.
        return new DateTime(StartTime.Ticks + m_values.Count * Header.Interval.ToTimeSpan().Ticks);
      }
    }
    public new DataBlockHeader Header { get { return (DataBlockHeader)m_blockHeader; } }
    public DataBlockFooter Footer { get { return m_blockFooter; } }
    public List<Single> Values { get { return m_values; } }

    private List<Single> m_values = new List<Single>();
    private DataBlockFooter m_blockFooter = new DataBlockFooter();

    public DeltaDataBlock(DataBlockHeader a_datablock) 
      : base(a_datablock)
    {
      HasFooter = false;
      // HasFooter stays false unless the footer object raises Parsed.
      m_blockFooter.Parsed += m_blockFooter_Parsed;
    }

    void m_blockFooter_Parsed(object sender, Commands.CommandParsedEventArgs e)
    {
      HasFooter = true;
    }
    public double[] ConvertToDoubles()
    {
      return Values.ConvertAll<double>(FloatToDouble).ToArray();
    }
    private static double FloatToDouble(float value)
    {
      return value;
    }
  }
}
