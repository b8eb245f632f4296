/*
 * Flat transfer copy of a maintenance plan: all MaintenancePlanDB columns except the three script
 * columns appear with the same names and nullability, without the string length limits. A
 * member-by-member copy from the entity therefore leaves BaseObjectType and BaseObjectId null and
 * OrderCount at 0 until something fills them, and script text never travels through this type.
 */
namespace BeasBusiness.Models.Maintenance.MaintenancePlan;

/// <summary>
/// BaseObjectType, BaseObjectId and OrderCount have no column in MaintenancePlanDB.
/// </summary>
public class MaintenancePlanDto
{
    /// <summary>
    /// The only required members, matching the entity's composite key.
    /// </summary>
    public required int MaintenanceNumber { get; set; }
    public required string PlanId { get; set; }
    public int? Active { get; set; }
    public string? Remarks { get; set; }
    public int? SortId { get; set; }
    public string? BaseObjectType { get; set; }
    public string? BaseObjectId { get; set; }
    public string? LongDescription { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? StartDisposition { get; set; }
    public string? BomItemCode { get; set; }
    public string? RoutingId { get; set; }
    public int? WorkOrderCreateMode { get; set; }
    public int? WorkOrderLeadDays { get; set; }
    public string? WorkOrderItemCode { get; set; }
    public string? WorkOrderType { get; set; }
    public int? ServiceCallCreateMode { get; set; }
    public int? ServiceCallLeadDays { get; set; }
    public string? ServiceCallSubject { get; set; }
    public int? ActivityCreateMode { get; set; }
    public int? ActivityLeadDays { get; set; }
    public string? ActivityDetails { get; set; }
    public int? InterruptionCreateMode { get; set; }
    public int? InterruptionLeadDays { get; set; }
    public string? InterruptionSubject { get; set; }
    public string? InterruptionReasonId { get; set; }
    public string? InterruptionFrom { get; set; }
    public string? InterruptionTo { get; set; }
    public int? UseInInterruption { get; set; }
    public decimal? EveryPieces { get; set; }
    public decimal? EveryHours { get; set; }
    public int? MaxDays { get; set; }
    public string? BitmapName { get; set; }
    public int? ColorId { get; set; }
    /// <summary>
    /// No length limits here; the entity caps each UDF at 254 characters, so longer input is not
    /// rejected by this type.
    /// </summary>
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }
    /// <summary>
    /// Non-nullable, so it reads 0 rather than null when no count was set.
    /// </summary>
    public int OrderCount { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
