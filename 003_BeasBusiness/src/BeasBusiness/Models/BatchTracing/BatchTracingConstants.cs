namespace BeasBusiness.Models.BatchTracing
{
    /// <summary>
    /// How a tracing link relates to the queried batch.
    /// </summary>
    public static class BatchTraceLinkTypes
    {
        /// <summary>The queried batch itself.</summary>
        public const string Root = "root";
        /// <summary>One step out from the queried batch.</summary>
        public const string Direct = "direct";
        /// <summary>Two or more steps out from the queried batch.</summary>
        public const string Indirect = "indirect";
    }

    /// <summary>
    /// Which side of the queried batch a link lies on.
    /// </summary>
    public static class BatchTraceDirections
    {
        /// <summary>What the batch is made from.</summary>
        public const string MadeFrom = "madeFrom";
        /// <summary>Where the batch is used.</summary>
        public const string UsedIn = "usedIn";
    }

    /// <summary>
    /// Which side(s) of the queried batch are traced.
    /// </summary>
    public static class BatchTraceAreas
    {
        /// <summary>Both sides.</summary>
        public const string All = "all";
        /// <summary>Direct links only.</summary>
        public const string Direct = "direct";
        /// <summary>Indirect links only.</summary>
        public const string Indirect = "indirect";
    }
}
