/*
 * Exposes a quality-control order as a public type with the same scalar fields as QcOrderDB, plus
 * values that table does not hold: the parent's DocumentNumber and NodeId, a batch block flag and
 * status, and three sample counters. Child lines and attachments travel as their own DTO sequences
 * instead of entity collections. The DataAnnotations attributes on the key and item fields take
 * effect only where validation is run on an instance. Setting the properties does not check them.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;
using BeasBusiness.Models.QcOrder.QcOrderLine;

namespace BeasBusiness.Models.QcOrder;

public class QcOrderDto
{
    /// <summary>
    /// MinLength(1) rejects "" because its length is 0, but it accepts " ", whose length is 1. It
    /// does not enforce the 80-character cap of the entity column.
    /// </summary>
    [MinLength(1)]
    public required string ChargeId { get; set; }
    
    /// <summary>
    /// Range(1, int.MaxValue) fails 0 and every negative DocumentNumber, so 1 is the smallest value
    /// that validates.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocumentNumber { get; set; }
    
    /// <summary>
    /// NodeId has no length attribute, so an empty string passes validation even though it is part
    /// of the key.
    /// </summary>
    public required string NodeId { get; set; }
    
    public int? DocEntry { get; set; }
    
    public string? ParentChargeId { get; set; }
    /// <summary>
    /// Together with ParentChargeId, these two give the parent's full three-part key, while
    /// QcOrderDB stores only ParentChargeId.
    /// </summary>
    public int? ParentDocumentNumber { get; set; }
    public string? ParentNodeId { get; set; }
    
    /// <summary>
    /// Like ChargeId, ItemCode is checked only for a length of at least 1 and not for the entity's
    /// 50-character limit.
    /// </summary>
    [MinLength(1)]
    public required string ItemCode { get; set; }
    
    public string? Version { get; set; }
    
    public string? DrawingNumber { get; set; }
    
    public string? Type { get; set; }
    
    public string? InspectionOrder { get; set; }
    
    public int? QcItemNumber { get; set; }
    
    public string? RuleId { get; set; }
    
    public string? BatchNumber { get; set; }
    
    public string? OriginalWarehouse { get; set; }
    
    public string? CardCode { get; set; }
    
    public string? Project { get; set; }
    
    public int? ProjectUid { get; set; }
    
    public string? BaseType { get; set; }
    
    public int? BaseDocEntry { get; set; }
    
    public string? BaseOrder { get; set; }
    
    public int? BaseLineNumber { get; set; }
    
    public int? BaseLineNumber2 { get; set; }
    
    public string? BaseBaseType { get; set; }
    
    public int? ProductionDocEntry { get; set; }
    
    public int? ProductionPositionId { get; set; }
    
    public int? ProductionPosId { get; set; }
    
    public int? ProductionMeasurement { get; set; }
    
    public DateTime? ProducedDate { get; set; }
    
    public string? Description { get; set; }
    
    public decimal? Quantity { get; set; }
    
    public string? UnitOfMeasure { get; set; }
    
    public string? Info { get; set; }
    
    public string? Image1 { get; set; }
    
    public string? Image2 { get; set; }
    
    public string? Image3 { get; set; }
    
    public decimal? CorrectionFactor { get; set; }
    
    public int? Status { get; set; }
    
    public string? StatusInfo { get; set; }
    
    public int? Release { get; set; }
    
    public string? ReleasePersonId { get; set; }
    
    public string? ReleasePersonName { get; set; }
    
    public string? ReleaseStationId { get; set; }
    
    public DateTime? ReleaseDate { get; set; }
    
    public string? PrintFlag { get; set; }
    
    public int? InternalKey { get; set; }
    
    public string? PersonId { get; set; }
    
    public string? Valuation { get; set; }
    
    public string? ValuationInfo { get; set; }
    
    public string? BlockReasonId { get; set; }
    
    public string? BlockReason { get; set; }
    
    public string? TypeValue { get; set; }
    
    public string? ClosedFlag { get; set; }
    
    public string? CloseOrderPersonName { get; set; }
    
    public DateTime? CloseOrderDate { get; set; }
    
    public string? Station { get; set; }
    
    public string? QcInfo { get; set; }
    
    public int? MaterialTransfer { get; set; }
    
    public string? VersionInfo { get; set; }
    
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
    
    public string? BeasVersion { get; set; }
    
    public int? BranchId { get; set; }
    
    public string? BranchName { get; set; }
    
    public DateTime? CreatedTimestamp { get; set; }
    
    public string? CreatedUser { get; set; }
    
    public DateTime? ModifiedTimestamp { get; set; }
    
    public string? ModifiedUser { get; set; }
    
    /// <summary>
    /// IsBatchBlocked and BatchStatus have no QcOrderDB column, and IsBatchBlocked defaults to
    /// false.
    /// </summary>
    public bool IsBatchBlocked { get; set; }
    
    public string? BatchStatus { get; set; }
    
    /// <summary>
    /// These counters are not nullable and default to 0, so an instance where they were never set
    /// reports zero for all three.
    /// </summary>
    public int SampleOpen { get; set; }
    public int SampleOk { get; set; }
    public int SampleError { get; set; }
    
    /// <summary>
    /// Both sequences start empty, so callers can enumerate them without a null check unless null
    /// is assigned.
    /// </summary>
    public IEnumerable<QcOrderLineDto> Lines { get; set; } = [];
    public IEnumerable<QcOrderAttachmentDto> Attachments { get; set; } = [];
}
