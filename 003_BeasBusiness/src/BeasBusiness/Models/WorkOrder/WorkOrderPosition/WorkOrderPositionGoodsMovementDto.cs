/*
 * Describes one goods-movement line for a work-order position: document key (DocEntry, LineNum),
 * item, quantity, source and target warehouse and bin, closed state, and the document line it
 * cancels. Kind, Details and Batches start as an empty string and empty lists, so readers can use
 * them without null checks.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    public class WorkOrderPositionGoodsMovementDto
    {
        public int DocEntry { get; set; }
        public int? DocNum { get; set; }
        public int LineNum { get; set; }
        public DateTime? DocDate { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public decimal? Quantity { get; set; }
        public string UnitOfMeasure { get; set; }
        public int BomLineId { get; set; }
        public string FromWarehouseCode { get; set; }
        public string ToWarehouseCode { get; set; }
        public string FromBinCode { get; set; }
        public string ToBinCode { get; set; }
        public bool Closed { get; set; }
        public int? CancelsDocEntry { get; set; }
        public int? CancelsLineNum { get; set; }
        public string Kind { get; set; } = string.Empty;
        public List<WorkOrderPositionTransferDetailDto> Details { get; set; } = new();
        public List<WorkOrderPositionMovementBatchDto> Batches { get; set; } = new();
    }
}
