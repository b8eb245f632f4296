/*
 * Carries one quality-control order across the API boundary as a flat object. The required members
 * ChargeId, DocumentNumber, NodeId and ItemCode must be set in every object initializer, and most
 * other members are nullable. The data-annotation attributes do not act when a property is
 * assigned. They apply only when a DataAnnotations validator or model binding checks the object.
 * Attachments travel in the Attachments collection, next to a separate AttachmentCount integer.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.QcOrder.QcOrderAttachment;

namespace BeasBusiness.Models.QcOrder;

public class QcOrderDto
{
    /// <summary>
    /// MinLength(1) makes an empty string fail validation. The required modifier only forces
    /// assignment, so without this attribute an empty ChargeId would pass.
    /// </summary>
    [MinLength(1)]
    public required string ChargeId { get; set; }

    /// <summary>
    /// Range(0, int.MaxValue) accepts zero and every positive value, and fails validation for
    /// negatives such as -1.
    /// </summary>
    [Range(0, int.MaxValue)]
    public required int DocumentNumber { get; set; }

    /// <summary>
    /// NodeId has no MinLength, unlike ChargeId and ItemCode, so an empty string passes validation
    /// as long as it is assigned.
    /// </summary>
    public required string NodeId { get; set; }
    
    public int? DocEntry { get; set; }

    /// <summary>
    /// The three Parent members have the same types as the ChargeId, DocumentNumber and NodeId
    /// triple, and all three are optional.
    /// </summary>
    public string? ParentChargeId { get; set; }
    public int? ParentDocumentNumber { get; set; }
    public string? ParentNodeId { get; set; }
    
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
    public string? CardName { get; set; }
    public int PlanInput { get; set; }
    public int? PlanOrderRelease { get; set; }
    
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
    /// <summary>
    /// StringLength(100) fails validation at 101 or more characters; null passes, so the member
    /// stays optional.
    /// </summary>
    [StringLength(100)]
    public string? ValuationInfo { get; set; }
    public string? BlockReasonId { get; set; }
    /// <summary>
    /// Same rule as ValuationInfo, with a 200-character limit.
    /// </summary>
    [StringLength(200)]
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
    public bool IsBatchBlocked { get; set; }
    public string? BatchStatus { get; set; }
    public string? ItemMatchCode { get; set; }
    public string? ItemRawMaterial { get; set; }
    public string? ItemMaterialGroup { get; set; }
    public string? PlanGroupId { get; set; }
    public string? WorkOrderReference { get; set; }
    public bool ItemBatchManaged { get; set; }
    /// <summary>
    /// SampleOpen, SampleOk and SampleError are plain ints, so they read as 0 rather than null when
    /// not set.
    /// </summary>
    public int SampleOpen { get; set; }
    public int SampleOk { get; set; }
    public int SampleError { get; set; }
    public int AttachmentCount { get; set; }
    /// <summary>
    /// Starts as an empty collection, so an instance built without attachments enumerates as empty
    /// instead of throwing on null. Only an explicit null assignment breaks that.
    /// </summary>
    public IEnumerable<QcOrderAttachmentDto> Attachments { get; set; } = [];
}
