/*
 * Defines the ABT command, which carries one unsigned 16-bit value that starts at 0 and is exposed
 * as BoostTime.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
  public class AnalogueBoostTime : XapCommand
  {
    #region Construction
    public AnalogueBoostTime() : base("ABT", DefaultSendPrefix, DefaultReceivePrefix)
    {
      this.Fields.Add(new FieldUInt16(0));
    }
    #endregion

    #region Public Properties
    public FieldUInt16 BoostTime { get { return this.Fields[0] as FieldUInt16; } }
    #endregion
  }
}
