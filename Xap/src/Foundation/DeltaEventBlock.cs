/*
 * Holds one event block's header and the event stamps that DeltaFile decodes into it; Header
 * requires an EventBlockHeader.
 */
using System.Collections.Generic;

namespace Xap.Foundation
{
  public class DeltaEventBlock : DeltaBlock
  {
    public List<EventStamp> EventStamps { get; private set; }

    public DeltaEventBlock(DeltaBlockHeader a_blockHeader) : base(a_blockHeader)
    {
      EventStamps = new List<EventStamp>();
    }

    public new EventBlockHeader Header { get { return (EventBlockHeader)m_blockHeader; } }

  }
}
