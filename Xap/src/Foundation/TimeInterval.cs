namespace Xap.Foundation
{
    /// <summary>
    /// Members have no explicit values, so each value is its position: OFF 0, ONE_SEC 1, ONE_HOUR
    /// 17, TWENTYFOUR_HOUR 24, FIVE_MS 25, FIVE_HUNDRED_MS 31, SESSION 32. Inserting or moving a member changes
    /// the value of every member after it. Because the millisecond intervals follow the 24 hour
    /// entry, numeric order is not duration order, so comparing values does not compare lengths of
    /// time.
    /// </summary>
    public enum TimeInterval
    {
        /// <summary>
        ///  meaning off.
        /// </summary>
        OFF,
        /// <summary>
        /// 0:0:1 -- index #. 1
        /// </summary>
        [TimeIntervalDetails("0:0:1")]
        ONE_SEC,
        /// <summary>
        /// 0:0:2
        /// </summary>
        [TimeIntervalDetails("0:0:2")]
        TWO_SEC,
        /// <summary>
        /// 0:0:3
        /// </summary>
        [TimeIntervalDetails("0:0:3")]
        THREE_SEC,
        /// <summary>
        /// 0:0:5
        /// </summary>
        [TimeIntervalDetails("0:0:5")]
        FIVE_SEC,
        /// <summary>
        /// 0:0:10
        /// </summary>
        [TimeIntervalDetails("0:0:10")]
        TEN_SEC,
        /// <summary>
        /// 0:0:15
        /// </summary>
        [TimeIntervalDetails("0:0:15")]
        FIFTEEN_SEC,
        /// <summary>
        /// 0:0:20
        /// </summary>
        [TimeIntervalDetails("0:0:20")]
        TWENTY_SEC,
        /// <summary>
        /// 0:0:30
        /// </summary>
        [TimeIntervalDetails("0:0:30")]
        THIRTY_SEC,
        /// <summary>
        /// 0:1
        /// </summary>
        [TimeIntervalDetails("0:1")]
        ONE_MIN,
        /// <summary>
        /// 0:2
        /// </summary>
        [TimeIntervalDetails("0:2")]
        TWO_MIN,
        /// <summary>
        /// 0:3
        /// </summary>
        [TimeIntervalDetails("0:3")]
        THREE_MIN,
        /// <summary>
        /// 0:5
        /// </summary>
        [TimeIntervalDetails("0:5")]
        FIVE_MIN,
        /// <summary>
        /// 0:10
        /// </summary>
        [TimeIntervalDetails("0:10")]
        TEN_MIN,
        /// <summary>
        /// 0:15
        /// </summary>
        [TimeIntervalDetails("0:15")]
        FIFTEEN_MIN,
        /// <summary>
        /// 0:20
        /// </summary>
        [TimeIntervalDetails("0:20")]
        TWENTY_MIN,
        /// <summary>
        /// 0:30
        /// </summary>
        [TimeIntervalDetails("0:30")]
        THIRTY_MIN,
        /// <summary>
        /// 1h -- index #.17
        /// </summary>
        [TimeIntervalDetails("1:0")]
        ONE_HOUR,
        /// <summary>
        /// 2:0
        /// </summary>
        [TimeIntervalDetails("2:0")]
        TWO_HOUR,
        /// <summary>
        /// 3:0
        /// </summary>
        [TimeIntervalDetails("3:0")]
        THREE_HOUR,
        /// <summary> 
        /// 4:0
        /// </summary>
        [TimeIntervalDetails("4:0")]
        FOUR_HOUR,
        /// <summary>
        /// 6:0
        /// </summary>
        [TimeIntervalDetails("6:0")]
        SIX_HOUR,
        /// <summary>
        ///  8:0
        /// </summary>
        [TimeIntervalDetails("8:0")]
        EIGHT_HOUR,
        /// <summary>
        /// 12:0
        /// </summary>
        [TimeIntervalDetails("12:0")]
        TWELVE_HOUR,
        /// <summary>
        /// 1.0 -- index
        /// </summary>
        [TimeIntervalDetails("1")]
        TWENTYFOUR_HOUR,
        /// <summary>
        /// 0.005
        /// </summary>
        [TimeIntervalDetails("0:0:0.005")]
        FIVE_MS,
        /// <summary>
        /// 0:0:0.01
        /// </summary>
        [TimeIntervalDetails("0:0:0.01")]
        TEN_MS,
        /// <summary>
        /// 0:0:0.02
        /// </summary>
        [TimeIntervalDetails("0:0:0.02")]
        TWENTY_MS,
        /// <summary>
        /// 0:0.05
        /// </summary>
        [TimeIntervalDetails("0:0:0.05")]
        FIFTY_MS,
        /// <summary>
        /// 0:0:0.1
        /// </summary>
        [TimeIntervalDetails("0:0:0.1")]
        ONE_HUNDRED_MS,
        /// <summary>
        /// 0:0:0.2
        /// </summary>
        [TimeIntervalDetails("0:0:0.2")]
        TWO_HUNDRED_MS,
        /// <summary>
        /// 0:0:0.5  
        /// </summary>
        [TimeIntervalDetails("0:0:0.5")]
        FIVE_HUNDRED_MS,    // index #.31
        /// <summary>
        /// Logged per session rather than at an interval; it has no time span.
        /// </summary>
        SESSION             // end - index #.32
    }

}
