/*
 * Defines the ABORT command, which carries no fields; both prefixes default to XapCommand's
 * defaults, and ToString(format) leaves all formatting to the base class.
 */
using Xap.Foundation.Commands.Fields;

namespace Xap.Foundation.Commands
{
  public class Abort : XapCommand
  {
    #region Construction
    /// <summary>
    /// Construct a new ABORT Command
    /// </summary>
    public Abort(string strSendPrefix = DefaultSendPrefix, string strReceivePrefix = DefaultReceivePrefix) : base("ABORT", strSendPrefix, strReceivePrefix)
    {
    }
    #endregion

    #region Methods
    public override string ToString(CommandFormat format)
    {
      return base.ToString(format);
    }
    #endregion
  }
}
