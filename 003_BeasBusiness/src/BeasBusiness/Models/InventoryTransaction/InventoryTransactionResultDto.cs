namespace BeasBusiness.Models.InventoryTransaction
{
    public class InventoryTransactionResultDto
    {
        /// <summary>
        /// Posted is false when the document was rejected; ReasonKey and ReasonDetail then say why.
        /// </summary>
        public bool Posted { get; set; }
        public string ReasonKey { get; set; }
        public string ReasonDetail { get; set; }
        /// <summary>
        /// LineNumber names the failing line, and Reserved and Available the stock figures behind a
        /// shortage, when they apply.
        /// </summary>
        public int? LineNumber { get; set; }
        public decimal? Reserved { get; set; }
        public decimal? Available { get; set; }
        public int? DocumentEntry { get; set; }
        public int? DocumentNumber { get; set; }
        /// <summary>
        /// Quantity and LineCount total the posted document.
        /// </summary>
        public decimal Quantity { get; set; }
        public int LineCount { get; set; }
        public string WarehouseCode { get; set; }

        /// <summary>
        /// Bin bookings that failed, together with the line and bin they were made for.
        /// </summary>
        public List<InventoryTransactionBinBookingErrorDto> BinBookingErrors { get; set; } = new();

        /// <summary>
        /// QC orders established for the receipt, so the caller can report what happened.
        /// Empty when none were established.
        /// </summary>
        public List<string> QcOrders { get; set; } = new();

        /// <summary>
        /// QC orders that could not be established, together with the line they were raised
        /// for. Kept apart from <see cref="QcOrders"/> so that callers can find the failed
        /// line without parsing display text.
        /// </summary>
        public List<InventoryTransactionQcOrderErrorDto> QcOrderErrors { get; set; } = new();
    }

    /// <summary>
    /// A QC order that could not be established for the line at <see cref="LineNumber"/>,
    /// held together with its reason.
    /// </summary>
    public class InventoryTransactionQcOrderErrorDto
    {
        /// <summary>
        /// Line index within the request.
        /// </summary>
        public int LineNumber { get; set; }
        public string Message { get; set; } = "";
    }

    /// <summary>
    /// A bin booking that failed for the line at <see cref="LineNumber"/>, with its bin and reason.
    /// </summary>
    public class InventoryTransactionBinBookingErrorDto
    {
        /// <summary>
        /// Line index within the request. BinCode stays empty when no bin was known.
        /// </summary>
        public int LineNumber { get; set; }
        public string BinCode { get; set; } = "";
        public string Message { get; set; } = "";
    }
}
