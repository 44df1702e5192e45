
namespace Xap.Foundation
{
    /// <summary>
    /// Codes used at message start, character 2 and 2000Pro only.
    /// </summary>
    public enum MessageTypeCode
    {
        /// <summary>
        /// None is 0, meaning no type code. The others are single byte values above 0xF0.
        /// </summary>
        None                        = 0x00,
        Generic_10bit_report        = 0xF2,
        Flow_10bit_report           = 0xF3,
        Flow_Pres_Compressed_report = 0xFC
    }
}
