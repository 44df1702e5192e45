using Valmebex.Data;

namespace Xap.Foundation
{
    /// <summary>
    /// Passed to command providers so each stage of a multi-command run knows its phase and the
    /// configuration in use.
    /// </summary>
    public class CommandProviderArgs
    {
        /// <summary>
        /// Represents a stage in a multiple commands execution process (zero based)
        /// </summary>
        public int Phase { get; private set; }

        /// <summary>
        /// Gets the configuration associated with the current provisioning process
        /// </summary>
        public XapConfig Config { get; private set; }
        /// <summary>
        /// Initializes a new instance of the CommandProviderArgs class with the specified configuration and phase data
        /// </summary>
        /// <param name="config">The configuration file to associate with the command providers</param>
        /// <param name="phase">The phase associated with the command providers invocation</param>
        public CommandProviderArgs(XapConfig config, int phase)
        {
            this.Config = config;
            this.Phase = phase;
        }
    }
}
