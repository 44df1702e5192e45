/*
 * File attribute codes, from read-only through directory and archive.
 */
using System.IO;

using Xap.Foundation.Communications;
using Xap.Foundation.Commands;

namespace Xap.Foundation.Enumerations
{
    public enum DeltaFileAttribute
    {
        Unknown = 0x00,
        Read_Only = 0x01,
        Hidden = 0x02,
        System = 0x04,
        Volume_Label = 0x08,
        /// <summary>
        /// These two are written in decimal: 10 is 0x0A and 20 is 0x14.
        /// </summary>
        Directory = 10,
        Archive = 20,
    }
}
