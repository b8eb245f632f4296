/*
 * Carries one stock-transfer document of several lines under a shared transaction type, work-order
 * link, date and reference. Its Lines list starts empty.
 */
namespace BeasBusiness.Models.InventoryTransaction
{
    public class MultipleStockTransferRequestDto
    {
        public string TransactionType { get; set; }
        public int? WorkOrderId { get; set; }
        public int? WorkOrderPositionId { get; set; }
        public int? BomLineId { get; set; }
        public DateTime? DocumentDate { get; set; }
        public string Reference { get; set; }
        public List<StockTransferLineRequestDto> Lines { get; set; } = new();
    }
}
