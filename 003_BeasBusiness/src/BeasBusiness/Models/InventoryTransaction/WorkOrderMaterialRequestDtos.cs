namespace BeasBusiness.Models.InventoryTransaction
{
    // Written from their callers: WoMaterialIssuesService builds these documents, and
    // InventoryTransactionsService posts them (IInventoryTransactionsRepository).

    /// <summary>
    /// A goods issue of materials for one work order position. Each line names the BOM line it
    /// issues for; the work order ids of the header apply to every line.
    /// </summary>
    public class WorkOrderMaterialGoodsIssueRequestDto
    {
        public int WorkOrderId { get; set; }
        public int WorkOrderPositionId { get; set; }
        public DateTime? DocumentDate { get; set; }
        public string? Reference { get; set; }
        public string? Comments { get; set; }
        public List<WorkOrderMaterialGoodsIssueLineDto> Lines { get; set; } = new();
    }

    /// <summary>
    /// A goods issue line that names the BOM line (material of the position) it issues for.
    /// </summary>
    public class WorkOrderMaterialGoodsIssueLineDto : GoodsIssueLineRequestDto
    {
        public int BomLineId { get; set; }
    }

    /// <summary>
    /// A stock transfer that moves the materials of one work order to a target warehouse (and
    /// bin), where they are held for the work order again.
    /// </summary>
    public class WorkOrderAllocationTransferRequestDto
    {
        public int WorkOrderId { get; set; }
        public string TargetWarehouseCode { get; set; } = "";
        public string? TargetBinCode { get; set; }
        public DateTime? DocumentDate { get; set; }
        public string? Comments { get; set; }
        public List<WorkOrderAllocationTransferLineDto> Lines { get; set; } = new();
    }

    /// <summary>
    /// One moved material line: the work order position and BOM line it belongs to, and the
    /// stock (warehouse, bin, RFID, batch) it is taken from.
    /// </summary>
    public class WorkOrderAllocationTransferLineDto : GoodsIssueLineRequestDto
    {
        public int WorkOrderPositionId { get; set; }
        public int BomLineId { get; set; }
    }
}
