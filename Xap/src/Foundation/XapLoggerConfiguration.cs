/*
 * Kinds of control output data, logged data and profile flags.
 */
using Xap.Foundation.Scripting;


namespace Xap.Foundation
{
    public enum ControlOutputDataType
    {
        Immediate = 0,
        Quantity = 1,
        Timed = 2,
        EnterHighThreshold = 3,
        EnterLowThreshold = 4,
        ClearHighThreshold = 5,
        ClearLowThreshold = 6,
        Regular = 7
    }

    public enum LoggedDataType
    {
        /// <summary>
        /// Regular is 0 here but 7 in ControlOutputDataType, so the two enums do not share values.
        /// </summary>
        Regular = 0,
        ControlOutput = 1
    }

    public enum ProfileFlagType
    {
        FixedWidth,
        Profile,
        Envelope
    }
}
