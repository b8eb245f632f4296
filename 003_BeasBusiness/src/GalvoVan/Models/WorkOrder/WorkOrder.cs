/*
 * Gives a work order three forms. WorkOrderDB maps the BEAS_FTHAUPT table through Entity
 * Framework. WorkOrderDto is the outward form and carries data-annotation validation.
 * WorkOrderDomain is a reduced internal form. WorkOrderDB stores several flags as nullable int
 * that WorkOrderDto exposes as bool, so any mapping between the two must convert them. The
 * close-check and dispatch DTOs report an outcome through an enum blocker and an optional reason
 * key.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder;

/// <summary>
/// Positions holds the order's lines as WorkOrderPositionDto items.
/// </summary>
public class WorkOrderDto
{
    /// <summary>
    /// Validation rejects 0 and negative keys. The required modifier forces every object
    /// initializer to set DocEntry.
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
    public string? StatusId { get; set; }
    public string? PrintFlag { get; set; }
    public decimal? Worktime { get; set; }
    public DateTime? IstZeit { get; set; }
    public int? ReceiptCount { get; set; }
    public string? PriorityId { get; set; }
    public bool PlanningOrder { get; set; }
    public bool Overhead { get; set; }
    public bool ApsStatus { get; set; }
    public bool Unvisible { get; set; }
    public bool FlagError { get; set; }
    public bool TimeCalculate { get; set; }
    /// <summary>
    /// Negative planned costs fail validation; the error text is a dotted message key, as it is on
    /// PlannedHours below.
    /// </summary>
    [Range(0.0, Double.MaxValue, ErrorMessage = "ENTITY.WORK_ORDER.MESSAGES.PLANNED_COSTS_NOT_NEGATIVE")]
    public decimal? PlannedCosts { get; set; }
    [Range(0, int.MaxValue, ErrorMessage = "ENTITY.WORK_ORDER.MESSAGES.PLANNED_HOURS_NOT_NEGATIVE")]
    public int? PlannedHours { get; set; }
    public int? Prjuid { get; set; }
    public int? ColorNr { get; set; }
    /// <summary>
    /// WorkOrderDB has no same-named property for CanConfirmTime, ConsideredInMaterialPlanning,
    /// ConsideredInAps, DocumentEntries, SollZeit, Status, StatusDescription, StatusPercentId,
    /// LastMessage or RescheduleReasonKey, so these are not copied straight from a table column.
    /// </summary>
    public bool CanConfirmTime { get; set; }
    public bool ConsideredInMaterialPlanning { get; set; }
    public bool ConsideredInAps { get; set; }
    public string? Documents { get; set; }
    /// <summary>
    /// The list stays null unless it is set, unlike Positions, which starts empty.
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
    /// <summary>
    /// Defaults to "Open" when nothing assigns a status.
    /// </summary>
    public string Status { get; set; } = "Open";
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
    /// Starts as an empty collection, so callers can enumerate it without a null check.
    /// </summary>
    public IEnumerable<WorkOrderPositionDto> Positions { get; set; } = [];
}

/// <summary>
/// One entry of a work order's document list: info text, version, cross-reference, and who made the
/// entry and when.
/// </summary>
public class WorkOrderDocumentEntryDto
{
    public string Info { get; set; }
    public string Version { get; set; }
    public string CrossRef { get; set; }
    public string EntryBy { get; set; }
    public DateTime? EntryOn { get; set; }
}

/// <summary>
/// Maps BEAS_FTHAUPT with DocEntry as the primary key. The permission attribute files the class
/// under the "work-orders" resource, and Auditable records it under the audit name "WorkOrder".
/// Because the class is internal, it stays inside this assembly.
/// </summary>
[PermissionResource("work-orders", Category = "Production", Module = "Work Orders")]
[Table("BEAS_FTHAUPT")]
[PrimaryKey(nameof(DocEntry))]
[BeasBusiness.Models.Audit.Auditable("WorkOrder", Category = "Production")]
internal class WorkOrderDB
{
    /// <summary>
    /// Key and the class-level PrimaryKey both mark BELNR_ID as the key column.
    /// </summary>
    [Key]
    [Column("BELNR_ID")]
    public required int DocEntry { get; set; }
    [Column("ABGKZ")]
    public bool Closed { get; set; }
    [Column("SPERRUNG")]
    public bool Locked { get; set; }
    [Column("ERFTSTAMP")]
    public DateTime? CreateDate { get; set; }
    [Column("LFGDAT")]
    public DateTime? DeliveryDate { get; set; }
    [Column("ABGKZ_DATE")]
    public DateTime? ClosedDate { get; set; }
    [Column("ANFZEIT")]
    public DateTime? StartDate { get; set; }
    [Column("ENDZEIT")]
    public DateTime? EndDate { get; set; }
    [Column("BELDAT")]
    public DateTime? OrderDate { get; set; }
    [Column("AUFTRAG")]
    [StringLength(50)]
    public string? SalesOrder { get; set; }
    /// <summary>
    /// The sales-order reference is stored three ways: SalesOrder as text of up to 50 characters,
    /// SalesOrderDocNum as a number, and SalesOrderLine as the position. Only SalesOrder has a
    /// counterpart in WorkOrderDto.
    /// </summary>
    [Column("AUFTRAGINT")]
    public int? SalesOrderDocNum { get; set; }
    [Column("AUFTRAGPOS")]
    public int? SalesOrderLine { get; set; }
    /// <summary>
    /// The names cross here. BaseEntry sits on a column that is literally named DocEntry, while
    /// this class's DocEntry property maps to BELNR_ID. A query on DocEntry therefore filters
    /// BELNR_ID.
    /// </summary>
    [Column("DocEntry")]
    public int? BaseEntry { get; set; }
    [Column("KALKBELNR_ID")]
    public int? PrecalculationId { get; set; }
    [Column("KND_ID")]
    [StringLength(20)]
    public string? CustomerId { get; set; }
    [Column("KNDNAME")]
    [StringLength(100)]
    public string? CustomerName { get; set; }
    [Column("KNDSTRASSE")]
    [StringLength(100)]
    public string? CustomerStreet { get; set; }
    [Column("KNDPLZ")]
    [StringLength(20)]
    public string? CustomerZip { get; set; }
    [Column("KNDORT")]
    [StringLength(100)]
    public string? CustomerCity { get; set; }
    [Column("KNDLAND")]
    [StringLength(50)]
    public string? CustomerCountry { get; set; }
    [Column("KNDTELEFON1")]
    [StringLength(50)]
    public string? CustomerPhone { get; set; }
    [Column("KND_SHIPTOCODE")]
    [StringLength(50)]
    public string? CustomerShipToCode { get; set; }
    [Column("ItemCode")]
    [StringLength(50)]
    public string? Item { get; set; }
    /// <summary>
    /// This is the longest text column in the table, at up to 4000 characters.
    /// </summary>
    [Column("ZUSATZTEXT")]
    [StringLength(4000)]
    public string? AdditionalText { get; set; }
    [Column("Project")]
    [StringLength(20)]
    public string? Project { get; set; }
    [Column("STATUS_ID")]
    [StringLength(20)]
    public string? StatusId { get; set; }
    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? PrintFlag { get; set; }
    [Column("SAMMELAUFTRAG")]
    public int? CollectiveOrder { get; set; }
    /// <summary>
    /// Stored as nullable int, whereas WorkOrderDto.TimeCalculate is bool. PlanningOrder, Overhead,
    /// ApsStatus, Unvisible and FlagError below follow the same pattern.
    /// </summary>
    [Column("TIMECALCULATE")]
    public int? TimeCalculate { get; set; }
    [Column("TYP")]
    [StringLength(30)]
    public string? Type { get; set; }
    [Column("BITMAPCLOSE")]
    [StringLength(50)]
    public string? PicturBitmap { get; set; }
    [Column("WORKTIME")]
    public decimal? Worktime { get; set; }
    [Column("ISTZEIT")]
    public DateTime? IstZeit { get; set; }
    [Column("RECEIPT_COUNT")]
    public int? ReceiptCount { get; set; }
    [Column("PRIOR_ID")]
    [StringLength(20)]
    public string? PriorityId { get; set; }
    [Column("PLANNINGORDER")]
    public int? PlanningOrder { get; set; }
    [Column("GEMEINKOSTEN")]
    public int? Overhead { get; set; }
    [Column("APSSTATUS")]
    public int? ApsStatus { get; set; }
    [Column("UNVISIBLE")]
    public int? Unvisible { get; set; }
    [Column("FLAG_ERROR")]
    public int? FlagError { get; set; }
    [Column("PLANNEDCOSTS")]
    public decimal? PlannedCosts { get; set; }
    [Column("PLANNEDHOURS")]
    public int? PlannedHours { get; set; }
    [Column("DOCUMENTS")]
    public string? Documents { get; set; }
    [Column("PRJUID")]
    public int? Prjuid { get; set; }
    [Column("COLORNR")]
    public int? ColorNr { get; set; }
    [Column("BPLId")]
    public int? BPLId { get; set; }
    [Column("BPLName")]
    [StringLength(100)]
    public string? BPLName { get; set; }
    [Column("PROJECTUSER1")]
    [StringLength(25)]
    public string? ProjectUser1 { get; set; }
    [Column("PROJECTUSER2")]
    [StringLength(25)]
    public string? ProjectUser2 { get; set; }
    [Column("PROJECTSTATE")]
    [StringLength(20)]
    public string? ProjectState { get; set; }
    [Column("PRJINFO1")]
    [StringLength(100)]
    public string? ProjInfo1 { get; set; }
    [Column("PRJINFO2")]
    [StringLength(100)]
    public string? ProjInfo2 { get; set; }
    [Column("PRJUDF1")]
    [StringLength(100)]
    public string? ProjUDF1 { get; set; }
    [Column("PRJUDF2")]
    [StringLength(100)]
    public string? ProjUDF2 { get; set; }
    [Column("PRJUDF3")]
    [StringLength(100)]
    public string? ProjUDF3 { get; set; }
    [Column("PRJUDF4")]
    [StringLength(100)]
    public string? ProjUDF4 { get; set; }
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }
    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }
    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }
    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }
    [Column("UDF5")]
    [StringLength(100)]
    public string? UDF5 { get; set; }
    [Column("UDF6")]
    [StringLength(100)]
    public string? UDF6 { get; set; }
    [Column("UDF7")]
    [StringLength(100)]
    public string? UDF7 { get; set; }
    [Column("UDF8")]
    [StringLength(100)]
    public string? UDF8 { get; set; }
    [Column("UDF9")]
    [StringLength(100)]
    public string? UDF9 { get; set; }
    [Column("UDF10")]
    [StringLength(100)]
    public string? UDF10 { get; set; }
    [Column("UDF11")]
    [StringLength(100)]
    public string? UDF11 { get; set; }
    [Column("UDF12")]
    [StringLength(100)]
    public string? UDF12 { get; set; }
    [Column("UDF13")]
    [StringLength(100)]
    public string? UDF13 { get; set; }
    [Column("UDF14")]
    [StringLength(100)]
    public string? UDF14 { get; set; }
    [Column("UDF15")]
    [StringLength(100)]
    public string? UDF15 { get; set; }

    /// <summary>
    /// StatusInfo is reached through StatusId (the STATUS_ID column) as a foreign key to
    /// WorkOrderStatusDB. Being virtual lets Entity Framework substitute a proxy when lazy loading
    /// is configured.
    /// </summary>
    [ForeignKey(nameof(StatusId))]
    public virtual WorkOrderStatusDB StatusInfo { get; set; }

    /// <summary>
    /// This is the other side of the relationship whose navigation on the position side is
    /// WorkOrderPositionDB.Header. Starting with an empty HashSet lets positions be added to a new
    /// instance straight away.
    /// </summary>
    [InverseProperty(nameof(WorkOrderPositionDB.Header))]
    public virtual ICollection<WorkOrderPositionDB> Positions { get; set; } = new HashSet<WorkOrderPositionDB>();
}

/// <summary>
/// Result of checking whether a work order may be closed. CanClose and RequiresConfirmation are
/// separate flags, Blocker and ReasonKey describe what stands in the way, and OpenLineNumbers
/// defaults to an empty list.
/// </summary>
public class WorkOrderCloseCheckDto
{
    public bool CanClose { get; set; }
    public bool RequiresConfirmation { get; set; }
    public WorkOrderCloseBlocker Blocker { get; set; }
    public string? ReasonKey { get; set; }
    public List<int> OpenLineNumbers { get; set; } = [];
}

/// <summary>
/// Outcome of a dispatch attempt: whether it was scheduled, an optional reason key and detail, the
/// resulting start and end dates, and counts of the positions and operations that were scheduled.
/// </summary>
public class WorkOrderDispatchResultDto
{
    public bool Scheduled { get; set; }
    public string? ReasonKey { get; set; }
    public string? ReasonDetail { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int PositionsScheduled { get; set; }
    public int OperationsScheduled { get; set; }
}

/// <summary>
/// Pre-check before dispatch. It reports whether dispatch is possible, which blocker applies, the
/// capacity-planning and auto-schedule settings, the current dates, and how many positions the
/// order has.
/// </summary>
public class WorkOrderDispatchCheckDto
{
    public bool CanDispatch { get; set; }
    public WorkOrderDispatchBlocker Blocker { get; set; }
    public string? ReasonKey { get; set; }
    public bool CapacityPlanningActive { get; set; }
    public bool ScheduleAutomatically { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int PositionCount { get; set; }
}

/// <summary>
/// Keeps only the header dates, the closed flag and the positions. Positions is a mutable List
/// here, unlike the IEnumerable on WorkOrderDto.
/// </summary>
internal class WorkOrderDomain
{
    public required int DocEntry { get; set; }
    public bool Closed { get; set; }
    public DateTime? CreateDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public DateTime? ClosedDate { get; set; }
    public DateTime? StartDate { get; set; }
    public List<WorkOrderPositionDomain> Positions { get; set; } = [];
}
