namespace BeasBusiness.Models.WoMaterialIssue;

/// <summary>
/// Key of a demand line. All three ids together identify it.
/// </summary>
public class WoMaterialIssueLineKeyDto
{
    public required int WorkOrderId { get; set; }
    public required int WorkOrderPositionId { get; set; }
    public required int BomLineId { get; set; }
}

/// <summary>
/// Asks for candidate stock for one line, given the plan so far, so that quantities already planned
/// elsewhere are deducted.
/// </summary>
public class WoMaterialIssueStockRequestDto
{
    public required WoMaterialIssueLineKeyDto Line { get; set; }
    public List<WoMaterialIssuePlanLineDto> Plan { get; set; } = [];
    /// <summary>Named distribution whose entire stock is deferred unless released reservation already returned it.</summary>
    public string? ExcludedWarehouseCode { get; set; }
}

/// <summary>
/// Raw stock row with its total reservation, before line-specific figures are worked out.
/// </summary>
public class WoMaterialIssueStockSourceDto
{
    public required string ItemCode { get; set; }
    public required string WarehouseCode { get; set; }
    public required string BinCode { get; set; }
    public required string Rfid { get; set; }
    public required int SysNumber { get; set; }
    public string? BatchNumber { get; set; }
    public string? DistNumber { get; set; }
    public string? Version { get; set; }
    public string? WarehouseName { get; set; }
    public string? ItemDescription { get; set; }
    public string? DrawingNumber { get; set; }
    public string? UnitOfMeasure { get; set; }
    public string? Info1 { get; set; }
    public string? Info2 { get; set; }
    public string? Info3 { get; set; }
    public string? Location { get; set; }
    public DateTime? ProductionDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public DateTime? ShelfLifeDate { get; set; }
    /// <summary>
    /// Stock and Reserved are separate totals. Which part a line can use is computed later as
    /// Available on WoMaterialIssueStockDto.
    /// </summary>
    public required decimal Stock { get; set; }
    public required decimal Reserved { get; set; }
    public string? BatchStatus { get; set; }
    public required bool BinLocked { get; set; }
}

/// <summary>
/// Stock row evaluated for one demand line. It separates reservations and plan assignments into
/// this line, this order and other lines.
/// </summary>
public class WoMaterialIssueStockDto
{
    public required string ItemCode { get; set; }
    public required string WarehouseCode { get; set; }
    public required string BinCode { get; set; }
    public required string Rfid { get; set; }
    public required int SysNumber { get; set; }
    public string? BatchNumber { get; set; }
    public string? DistNumber { get; set; }
    public string? Version { get; set; }
    public string? WarehouseName { get; set; }
    public string? ItemDescription { get; set; }
    public string? DrawingNumber { get; set; }
    public string? UnitOfMeasure { get; set; }
    public string? Info1 { get; set; }
    public string? Info2 { get; set; }
    public string? Info3 { get; set; }
    public string? Location { get; set; }
    public DateTime? ProductionDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public DateTime? ShelfLifeDate { get; set; }
    public required decimal Stock { get; set; }
    /// <summary>Total reservations for this source, retained for detailed callers.</summary>
    public required decimal Reserved { get; set; }
    /// <summary>Reservation already held by the requested demand line.</summary>
    public required decimal ReservedForLine { get; set; }
    /// <summary>Reservation held by other lines of the same work order.</summary>
    public required decimal ReservedForOrder { get; set; }
    /// <summary>Quantity already assigned to the requested line in the supplied plan.</summary>
    public required decimal AssignedToLine { get; set; }
    /// <summary>Quantity assigned to other lines in the supplied plan.</summary>
    public required decimal AssignedToOtherLines { get; set; }
    /// <summary>Quantity still selectable by this demand line.</summary>
    public required decimal Available { get; set; }
    /// <summary>
    /// Ranks the source warehouse for selection. Its ordering is not defined here.
    /// </summary>
    public required int WarehouseTier { get; set; }
    public string? BatchStatus { get; set; }
    /// <summary>
    /// Reports whether the bin is locked. Whether a locked bin affects Available is not decided in
    /// this type.
    /// </summary>
    public required bool BinLocked { get; set; }
}
