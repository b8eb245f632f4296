/*
 * Carries one goods-receipt movement of a single item. It has the same shape as the issue request,
 * plus what a receipt adds: supplier and internal serials, manufacturing, admission and expiry
 * dates, and an optional price.
 */
namespace BeasBusiness.Models.InventoryTransaction
{
    public class GoodsReceiptRequestDto
    {
        public string TransactionType { get; set; }
        public string ItemCode { get; set; } = "";
        /// <summary>
        /// WorkOrderId, WorkOrderPositionId and BomLineId match the arguments
        /// SapWorkOrderLink.Apply writes as stamps, and null leaves a stamp empty.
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
        /// <summary>
        /// Quantity is a plain decimal and reads 0 when it is not set.
        /// </summary>
        public decimal Quantity { get; set; }
        public string Notes { get; set; }
        public string SupplierSerial { get; set; }
        public string InternalSerial { get; set; }
        public DateTime? ManufacturingDate { get; set; }
        public DateTime? AdmissionDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        /// <summary>
        /// Price is nullable, so an unset price can be told apart from a price of zero.
        /// </summary>
        public decimal? Price { get; set; }
        public string ProjectCode { get; set; }
        public string CostCenter { get; set; }
        public string EntryReason { get; set; }
        /// <summary>
        /// UserFields stays null until it is set.
        /// </summary>
        public Dictionary<string, string> UserFields { get; set; }
    }
}
