/*
 * Base for a logged block tied to its parsed header: the channel and start time both come from
 * that header, and ParseBlock does nothing unless a subclass overrides it.
 */
using System;
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation
{
  public abstract class DeltaBlock
  {
    public const float NoDataValue = float.MaxValue;
    protected DeltaBlockHeader m_blockHeader;

    public ChannelIndex Channel
    {
      get { return m_blockHeader.Channel; }
    }
    public virtual DateTime StartTime
    {
      get { return m_blockHeader.Date; }
    }

    public DeltaBlock(DeltaBlockHeader a_blockHeader)
    {
      m_blockHeader = a_blockHeader;
    }

    public virtual void ParseBlock(byte[] bytes)
    {
    }
  }
}
