/*
 * Defines the request and result shapes for posting work-order material issues. A request carries
 * a plan of lines, and each line names a work order, position, BOM line, item, warehouse and stock
 * source together with a quantity. The result lists one document result per work order position.
 * It can also report a refusal, errors, and the line that caused the refusal.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.InventoryTransaction;

namespace BeasBusiness.Models.WoMaterialIssue;

public class WoMaterialIssuePlanLineDto
{
    public required int WorkOrderId { get; set; }
    public required int WorkOrderPositionId { get; set; }
    public required int BomLineId { get; set; }
    public required string ItemCode { get; set; }
    public required string WarehouseCode { get; set; }
    /// <summary>
    /// BinCode and Rfid default to empty strings and SysNumber defaults to 0, so these fields are
    /// never null when a client omits them.
    /// </summary>
    public string BinCode { get; set; } = "";
    public string Rfid { get; set; } = "";
    public int SysNumber { get; set; }
    public string? DistNumber { get; set; }
    public string? Version { get; set; }
    public required decimal Quantity { get; set; }
}

public class WoMaterialIssuePostRequestDto
{
    public DateTime? DocumentDate { get; set; }
    public string? Comments { get; set; }
    public List<WoMaterialIssuePlanLineDto> Plan { get; set; } = [];
}

public class WoMaterialIssueDocumentResultDto
{
    public required int WorkOrderId { get; set; }
    public required int WorkOrderPositionId { get; set; }
    public required InventoryTransactionResultDto Result { get; set; }
}

public class WoMaterialIssuePostResultDto
{
    public List<WoMaterialIssueDocumentResultDto> Documents { get; set; } = [];
    public InventoryTransactionResultDto? Refusal { get; set; }
    public string? Error { get; set; }
    /// <summary>
    /// Reservation errors and reservation-release errors are kept in separate lists, and both start
    /// empty.
    /// </summary>
    public List<string> ReservationErrors { get; set; } = [];
    public List<string> ReservationReleaseErrors { get; set; } = [];
    /// <summary>
    /// These four fields identify the refused line by the same work order, position, BOM line and
    /// item keys that a plan line carries.
    /// </summary>
    public int? RefusedWorkOrderId { get; set; }
    public int? RefusedWorkOrderPositionId { get; set; }
    public int? RefusedBomLineId { get; set; }
    public string? RefusedItemCode { get; set; }
}
