using System;

namespace BeasBusiness.Others.Shared
{
    /// <summary>
    /// The boundary values that stand for an indefinite end and an unbounded
    /// start of a time range.
    /// </summary>
    public static class InterruptionSentinel
    {
        /// <summary>
        /// Ranges are open-ended when they end on this date or start at DateTime.MinValue, so
        /// comparisons must use these exact values.
        /// </summary>
        public static readonly DateTime IndefiniteEnd = new DateTime(2050, 1, 1);
        public static readonly DateTime UnboundedStart = DateTime.MinValue;
    }
}
