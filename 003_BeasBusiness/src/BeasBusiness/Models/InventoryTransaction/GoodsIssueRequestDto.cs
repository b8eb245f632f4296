/*
 * Carries one goods-issue movement of a single item. It holds the item, its source warehouse, bin
 * and batch, and the quantity, along with an optional work-order link, posting details and free
 * user fields.
 */
namespace BeasBusiness.Models.InventoryTransaction
{
    public class GoodsIssueRequestDto
    {
        public string TransactionType { get; set; }
        /// <summary>
        /// ItemCode starts as an empty string, while the other text fields here start as null.
        /// </summary>
        public string ItemCode { get; set; } = "";
        /// <summary>
        /// These three ids match the arguments SapWorkOrderLink.Apply writes as work-order stamps,
        /// and a null one leaves that stamp empty.
        /// </summary>
        public int? WorkOrderId { get; set; }
        public int? WorkOrderPositionId { get; set; }
        public int? BomLineId { get; set; }
        public DateTime? DocumentDate { get; set; }
        public string Reference { get; set; }
        public string ItemDescription { get; set; }
        public string Version { get; set; }
        public string WarehouseCode { get; set; }
        public string BinCode { get; set; }
        public string BatchNumber { get; set; }
        public decimal Quantity { get; set; }
        public string Notes { get; set; }
        public string ProjectCode { get; set; }
        public string CostCenter { get; set; }
        public string EntryReason { get; set; }
        /// <summary>
        /// UserFields has no initializer and stays null until the caller sets it.
        /// </summary>
        public Dictionary<string, string> UserFields { get; set; }
    }
}
