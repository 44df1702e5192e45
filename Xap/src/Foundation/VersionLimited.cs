using System;

namespace Xap.Foundation
{
    /// <summary>
    /// Represents information about the version that a comamnd uses, provided via a version.xml file in the command section
    /// </summary>
    public class VersionInformation
    {
        /// <summary>
        /// Gets or sets the minimum supported version limit for a command
        /// </summary>
        public Version MinVersion;
        /// <summary>
        /// Gets or sets the maximum supported version limit for a command
        /// </summary>
        public Version MaxVersion;
        /// <summary>
        /// Gets or sets whether the command has a maximum version
        /// </summary>
        public Boolean HasMax;
        /// <summary>
        /// Gets or sets whether the command has a minimum version
        /// </summary>
        public Boolean HasMin;
    }

    /// <summary>
    /// A missing bound is skipped through HasMin/HasMax, not through MinVersion or MaxVersion being
    /// null.
    /// </summary>
    public static class VersionLimitedExtensions
    {
        /// <summary>
        /// Determines whether this command is supported by a particular Xap unit revision
        /// </summary>
        /// <param name="version">The version to limit against</param>
        /// <returns>True if the command is supported, false otherwise</returns>
        public static bool IsSupported(this IVersionLimited item, Version version)
        {
            //Don't apply any restrictions if we don't have version information
            if (item.VersionInformation == null)
                return true;

            // Both bounds are inclusive: with MinVersion 1.2 and MaxVersion 2.0, versions 1.2 and
            // 2.0 are supported and 2.0.1 is not.
            return (!item.VersionInformation.HasMax || version <= item.VersionInformation.MaxVersion) &&
                   (!item.VersionInformation.HasMin || version >= item.VersionInformation.MinVersion);
        }
    }
}
