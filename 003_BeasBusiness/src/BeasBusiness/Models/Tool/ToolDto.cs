/*
 * Carries one tool across the API: it mirrors the BEAS_WKZ columns of ToolDB and adds the
 * component bill of materials, the cost-change log and document entries. Blocked, Chooseable,
 * Active and CapacityCheckLimit are bools here, where ToolDB stores integer flags or a
 * one-character column. ToolDomain holds the save rules for the matching fields.
 */
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool.ToolComponent;
using BeasBusiness.Models.Tool.ToolCostChange;

namespace BeasBusiness.Models.Tool;

public class ToolDto
{
  /// <summary>
  /// Required; at most 20 characters after trimming, with no '/'.
  /// </summary>
  public required string Code { get; set; }
  public string? Description { get; set; }
  /// <summary>
  /// 'W' for a tool or 'H' for a utility; any other value, null included, fails validation.
  /// </summary>
  public string? ToolTypeId { get; set; }
  public string? ItemCode { get; set; }
  public string? DrawingNumber { get; set; }
  public string? Kind { get; set; }
  public string? CardCode { get; set; }
  public string? Project { get; set; }
  public string? Warehouse { get; set; }
  public string? BinLocation { get; set; }
  /// <summary>
  /// Null is allowed, otherwise at least 1; above 1, normalizing resets capacity planning and
  /// determined time and clears the block.
  /// </summary>
  public int? Quantity { get; set; }
  public string? Remarks { get; set; }
  /// <summary>
  /// When false, normalizing clears BlockedUntil and BlockedReason.
  /// </summary>
  public bool Blocked { get; set; }
  public DateTime? BlockedUntil { get; set; }
  public string? BlockedReason { get; set; }
  public DateTime? PurchaseDate { get; set; }
  public string? VendorCode { get; set; }
  public string? Manufacturer { get; set; }
  public decimal? AcquisitionCost { get; set; }
  /// <summary>
  /// 0 = quantity, 1 = time, or null.
  /// </summary>
  public int? CostPer { get; set; }
  public decimal? OperatingDuration { get; set; }
  public decimal? OperatingTime { get; set; }
  public decimal? MaintenanceCost { get; set; }
  public int? MaintenanceCostPer { get; set; }
  /// <summary>
  /// 1 = minute, 60 = hour, or null.
  /// </summary>
  public int? TimeCostTimePer { get; set; }
  public decimal? TimeCostGk { get; set; }
  public decimal? TimeCostVk { get; set; }
  public string? KTimeTypeId { get; set; }
  public string? WTimeTypeId { get; set; }
  public string? PurchaseRemarks { get; set; }
  public decimal? Yield { get; set; }
  public int? ApsView { get; set; }
  public int? CapacityPlanning { get; set; }
  public bool CapacityCheckLimit { get; set; }
  public int? DeterminedTime { get; set; }
  /// <summary>
  /// Normalizing forces this to false when DeterminedTime is 0 or the tool is a utility.
  /// </summary>
  public bool Chooseable { get; set; }
  public string? Status { get; set; }
  public string? MaintenanceInfo { get; set; }
  public DateTime? CounterReading { get; set; }
  public DateTime? CounterReadingDate { get; set; }
  public string? Image1 { get; set; }
  public string? Image2 { get; set; }
  public string? Image3 { get; set; }
  public string? Documents { get; set; }
  public List<ResourceDocumentEntryDto>? DocumentEntries { get; set; }
  public string? UDF1 { get; set; }
  public string? UDF2 { get; set; }
  public string? UDF3 { get; set; }
  public string? UDF4 { get; set; }
  public DateTime? CreatedTimestamp { get; set; }
  public string? CreatedUser { get; set; }
  public DateTime? ModifiedTimestamp { get; set; }
  public string? ModifiedUser { get; set; }
  /// <summary>
  /// Positions must be at least 1 and unique, and no component may equal the tool's own code,
  /// ignoring case.
  /// </summary>
  public List<ToolComponentDto>? Components { get; set; }
  public List<ToolCostChangeDto>? CostChanges { get; set; }

  /// <summary>
  /// Starts as true, so a DTO built without setting it describes an active tool.
  /// </summary>
  public bool Active { get; set; } = true;
}
