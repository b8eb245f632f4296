using System;

namespace BeasBusiness.Others.Shared
{
    /// <summary>
    /// The single source of truth for the interruption date sentinels.
    /// </summary>
    public static class InterruptionSentinel
    {
        /// <summary>
        /// End date used for "open-ended / until further notice" interruptions.
        /// </summary>
        public static readonly DateTime IndefiniteEnd = new DateTime(2050, 01, 01);

        /// <summary>
        /// Lower bound for unclosed interruption queries — intentionally
        /// DateTime.MinValue so that all earlier rows stay selectable.
        /// </summary>
        public static readonly DateTime UnboundedStart = DateTime.MinValue;
    }
}
