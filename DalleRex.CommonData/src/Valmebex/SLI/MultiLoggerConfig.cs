/*
 * SLI subclasses of the channel and logging-function config types; each constructor passes its SLI
 * parent to the base, so functions sit under channels and channels under an SLI logger.
 */
using System.Windows.Forms;

using DalleRex.CommonData;

namespace Valmebex.SLI
{
	#region SLI

	#region SLIChannelConfig
	public class SLIChannelConfig : ChannelConfig
	{
		#region  Constructors
		public SLIChannelConfig(SLILoggerConfig objSLILoggerConfig) : base(objSLILoggerConfig)
		{
		}
		#endregion
	}
	#endregion

	#region SLILoggingFunctionConfig
	public class SLILoggingFunctionConfig : LoggingFunctionConfig
	{
		#region  Constructors
		public SLILoggingFunctionConfig(SLIChannelConfig objSLIChannelConfig) : base(objSLIChannelConfig)
		{
		}
		#endregion //Constructors
	}

	#endregion //Base Function Class
	#endregion
}
