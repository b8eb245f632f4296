namespace BeasBusiness.Models.InventoryTransaction
{
    /// <summary>
    /// One stock transfer line from a warehouse/bin to another, posted as a one-line transfer.
    /// Written from its callers (InventoryTransactionsController, InventoryTransactionsService).
    /// </summary>
    public class StockTransferRequestDto
    {
        public string TransactionType { get; set; }
        public string ItemCode { get; set; } = "";
        public int? WorkOrderId { get; set; }
        public int? WorkOrderPositionId { get; set; }
        public int? BomLineId { get; set; }
        public DateTime? DocumentDate { get; set; }
        public string Reference { get; set; }
        public string ItemDescription { get; set; }
        public string Version { get; set; }
        public string FromWarehouseCode { get; set; }
        public string FromBinCode { get; set; }
        public string ToWarehouseCode { get; set; }
        public string ToBinCode { get; set; }
        public string BatchNumber { get; set; }
        public decimal Quantity { get; set; }
        public string Notes { get; set; }
        public string ProjectCode { get; set; }
        public string CostCenter { get; set; }
        public string EntryReason { get; set; }
        public Dictionary<string, string> UserFields { get; set; }
    }

    /// <summary>
    /// One line of a multiple stock transfer; the work-order ids come from the header.
    /// </summary>
    public class StockTransferLineRequestDto
    {
        public string ItemCode { get; set; } = "";
        public string ItemDescription { get; set; }
        public string Version { get; set; }
        public string FromWarehouseCode { get; set; }
        public string FromBinCode { get; set; }
        public string ToWarehouseCode { get; set; }
        public string ToBinCode { get; set; }
        public string BatchNumber { get; set; }
        public decimal Quantity { get; set; }
        public string Notes { get; set; }
        public string ProjectCode { get; set; }
        public string CostCenter { get; set; }
    }
}
