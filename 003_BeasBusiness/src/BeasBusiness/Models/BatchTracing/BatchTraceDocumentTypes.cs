namespace BeasBusiness.Models.BatchTracing
{
    /// <summary>
    /// The document type a tracing link was produced in.
    /// </summary>
    public static class BatchTraceDocumentTypes
    {
        /// <summary>QC order.</summary>
        public const string QcOrder = "QC";

        /// <summary>QC release.</summary>
        public const string QcRelease = "QC_RELEASE";

        /// <summary>Batch transfer.</summary>
        public const string BatchTransfer = "BATCH_TRANSFER";

        /// <summary>Batch split.</summary>
        public const string BatchSplit = "BATCH_SPLIT";

        /// <summary>Bin location transfer.</summary>
        public const string BinTransfer = "BIN_TRANSFER";
    }
}
