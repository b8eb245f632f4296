/*
 * Carries a work order header with its positions, mirroring WorkOrderDB's columns. It also adds
 * values that have no column there, such as Status, RescheduleReasonKey, SollZeit,
 * StatusDescription, StatusPercentId, LastMessage and the CanConfirmTime and Considered flags.
 * Range attributes reject invalid values when DataAnnotations validation runs.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder;

public class WorkOrderDto
{
    /// <summary>
    /// Range starts at 1, so a DocEntry of 0 or below fails validation. Being required, it must be
    /// set in the initializer.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }
    public bool Closed { get; set; }
    public bool Locked { get; set; }
    public DateTime? CreateDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public DateTime? ClosedDate { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public DateTime? OrderDate { get; set; }
    public string? RescheduleReasonKey { get; set; }
    public string? SalesOrder { get; set; }
    public string? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerStreet { get; set; }
    public string? CustomerZip { get; set; }
    public string? CustomerCity { get; set; }
    public string? CustomerCountry { get; set; }
    public string? CustomerPhone { get; set; }
    public string? CustomerShipToCode { get; set; }
    public string? Item { get; set; }
    public string? Type { get; set; }
    public string? PicturBitmap { get; set; }
    public string? AdditionalText { get; set; }
    public string? Project { get; set; }
    /// <summary>
    /// Defaults to "Open" until something assigns it; this text is separate from StatusId.
    /// </summary>
    public string Status { get; set; } = "Open";
    public string? StatusId { get; set; }
    public string? PrintFlag { get; set; }
    public decimal? Worktime { get; set; }
    public DateTime? IstZeit { get; set; }
    public int? ReceiptCount { get; set; }
    public string? PriorityId { get; set; }
    /// <summary>
    /// These flags are bool here but nullable int in WorkOrderDB.
    /// </summary>
    public bool PlanningOrder { get; set; }
    public bool Overhead { get; set; }
    public bool ApsStatus { get; set; }
    public bool Unvisible { get; set; }
    public bool TimeCalculate { get; set; }
    /// <summary>
    /// RangeAttribute treats null as valid, so a missing cost passes and only a negative one fails;
    /// for example, -5 yields the CostPlanCannotBeNegative message.
    /// </summary>
    [Range(0, double.MaxValue, ErrorMessage = "CostPlanCannotBeNegative")]
    public decimal? PlannedCosts { get; set; }
    /// <summary>
    /// The same rule applies to hours: null passes, 0 passes, and -1 fails with
    /// PlannedHoursCannotBeNegative.
    /// </summary>
    [Range(0, int.MaxValue, ErrorMessage = "PlannedHoursCannotBeNegative")]
    public int? PlannedHours { get; set; }
    public int? Prjuid { get; set; }
    public int? ColorNr { get; set; }
    public bool CanConfirmTime { get; set; }
    public bool ConsideredInMaterialPlanning { get; set; }
    public bool ConsideredInAps { get; set; }
    public string? Documents { get; set; }
    /// <summary>
    /// Nullable, unlike Positions, so readers must handle a missing list as well as an empty one.
    /// </summary>
    public List<WorkOrderDocumentEntryDto>? DocumentEntries { get; set; }
    public int? BPLId { get; set; }
    public string? BPLName { get; set; }
    public string? ProjectUser1 { get; set; }
    public string? ProjectUser2 { get; set; }
    public string? ProjectState { get; set; }
    public string? ProjInfo1 { get; set; }
    public string? ProjInfo2 { get; set; }
    public string? ProjUDF1 { get; set; }
    public string? ProjUDF2 { get; set; }
    public string? ProjUDF3 { get; set; }
    public string? ProjUDF4 { get; set; }
    public decimal SollZeit { get; set; }
    public string? StatusDescription { get; set; }
    public int? StatusPercentId { get; set; }
    public DateTime? LastMessage { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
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
    /// Starts as an empty sequence, so a new instance can be enumerated without a null check.
    /// </summary>
    public IEnumerable<WorkOrderPosition.WorkOrderPositionDto> Positions { get; set; } = [];
}
