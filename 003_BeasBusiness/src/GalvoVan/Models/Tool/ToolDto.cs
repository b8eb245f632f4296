/*
 * Carries one tool out of the service, field for field as ToolDB, except that Active is a
 * non-nullable bool while ToolDB.Active is a nullable int, so whatever fills this DTO decides how
 * a null or any stored number becomes true or false.
 */
namespace BeasBusiness.Models.Tool
{
  public class ToolDto
  {
    public required string Code { get; set; }
    public string? Description { get; set; }
    public string? ToolTypeId { get; set; }
    public string? ItemCode { get; set; }
    public string? DrawingNumber { get; set; }
    public string? CardCode { get; set; }
    public bool Active { get; set; }
    public decimal? AcquisitionCost { get; set; }
    public int? CostPer { get; set; }
    public decimal? OperatingDuration { get; set; }
    public decimal? OperatingTime { get; set; }
    public decimal? MaintenanceCost { get; set; }
    public int? MaintenanceCostPer { get; set; }
    public int? TimeCostTimePer { get; set; }
    public decimal? TimeCostGk { get; set; }
    public decimal? TimeCostVk { get; set; }
    public string? KTimeTypeId { get; set; }
    public string? WTimeTypeId { get; set; }
    public decimal? Yield { get; set; }
    public int? ApsView { get; set; }
    public int? CapacityPlanning { get; set; }
    public int? DeterminedTime { get; set; }
  }
}
