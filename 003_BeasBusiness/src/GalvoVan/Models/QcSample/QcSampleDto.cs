namespace BeasBusiness.Models.QcSample;

/// <summary>
/// Read shape for a quality-control sample (<c>BEAS_QSDATA</c> joined to the stock-receipt line it inspects),
/// trimmed to the fields the detail and grid surfaces consume. A valuation's text comes from
/// <c>BEAS_QSVALUATION.DESCRIPTION</c>.
/// </summary>
public class QcSampleDto
{
    /// <summary>Stock-receipt document number — part of the join key to the batch.</summary>
    public int DocumentNumber { get; set; }

    /// <summary>Part of the join key to the batch — <c>string(50)</c>.</summary>
    public string? ItemCode { get; set; }

    /// <summary>Drawing number — <c>string(50)</c>, nullable.</summary>
    public string? DrawingNumber { get; set; }

    /// <summary>The sample's one-letter trigger type; <c>string(1)</c>.</summary>
    public string? Type { get; set; }

    /// <summary>Inspection order reference; <c>string(20)</c>, nullable.</summary>
    public string? InspectionOrder { get; set; }

    /// <summary>Part of the join key to the batch — <c>string(50)</c>.</summary>
    public string? BatchNumber { get; set; }

    /// <summary>Part of the join key to the batch — <c>string(50)</c>.</summary>
    public string ChargeId { get; set; } = string.Empty;

    /// <summary>Part of the join key to the batch — <c>string(50)</c>.</summary>
    public string NodeId { get; set; } = string.Empty;

    /// <summary>Free-text note; <c>string(255)</c>, nullable.</summary>
    public string? Info { get; set; }

    /// <summary>Production-order reference; plain <c>int</c>, nullable.</summary>
    public int? ProductionDocEntry { get; set; }

    /// <summary>Production-order position reference; plain <c>int</c>, nullable.</summary>
    public int? ProductionPositionId { get; set; }

    /// <summary>Production-order position reference; plain <c>int</c>, nullable.</summary>
    public int? ProductionPosId { get; set; }

    /// <summary>Closed flag; <c>string(1)</c>, nullable.</summary>
    public string? ClosedFlag { get; set; }

    /// <summary>Order-tree node reference; <c>string(20)</c>, nullable.</summary>
    public string? OrderNodeId { get; set; }

    /// <summary>Free-text note; <c>string(100)</c>, nullable.</summary>
    public string? UDF1 { get; set; }
    /// <summary>Free-text note; <c>string(100)</c>, nullable.</summary>
    public string? UDF2 { get; set; }
    /// <summary>Free-text note; <c>string(100)</c>, nullable.</summary>
    public string? UDF3 { get; set; }
    /// <summary>Free-text note; <c>string(100)</c>, nullable.</summary>
    public string? UDF4 { get; set; }

    /// <summary>Production-measurement reference code; plain <c>int</c>, nullable.</summary>
    public int? ProductionMeasurement { get; set; }

    /// <summary>The sample's acceptance flag; <c>string(1)</c>, nullable.</summary>
    public string? InspectionFlag { get; set; }

    /// <summary>Free-text reason; <c>string(20)</c>, nullable — separate from <see cref="BlockReasonId"/>.</summary>
    public string? BlockReason { get; set; }

    /// <summary>Which block reason was chosen; <c>string(20)</c>.</summary>
    public string? BlockReasonId { get; set; }

    /// <summary>Which valuation was chosen; <c>string(20)</c>.</summary>
    public string? ValuationId { get; set; }

    /// <summary>The valuation's own text (<c>BEAS_QSVALUATION.DESCRIPTION</c>), resolved from <see cref="ValuationId"/> — read-only on this shape.</summary>
    public string? ValuationText { get; set; }

    /// <summary>Whether a failed test release block can be released automatically; plain <c>int</c>, nullable.</summary>
    public int? ReleaseAutomatic { get; set; }

    /// <summary>Release flag; plain <c>int</c>, nullable.</summary>
    public int? Release { get; set; }

    /// <summary>The person who released the sample — nullable.</summary>
    public string? ReleasePersonId { get; set; }

    /// <summary>Name of the person who released the sample — nullable.</summary>
    public string? ReleasePersonName { get; set; }

    /// <summary>The station the sample was released at — nullable.</summary>
    public string? ReleaseStationId { get; set; }

    /// <summary>When the sample was released — nullable.</summary>
    public DateTime? ReleaseDate { get; set; }

    /// <summary>The sample's document entry; nullable.</summary>
    public int? DocEntry { get; set; }

    /// <summary>Stock batch distinct from the receipt-line <see cref="BatchNumber"/>; <c>string(100)</c>, nullable.</summary>
    public string? DistNumber { get; set; }

    /// <summary>Nullable <c>datetime</c> audit-tuple field — populated by the server, never bound from a client value.</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Nullable <c>string(25)</c> audit-tuple field — populated by the server, never bound from a client value.</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Nullable <c>datetime</c> audit-tuple field — populated by the server on every write, never bound from a client value.</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Nullable <c>string(25)</c> audit-tuple field — populated by the server on every write, never bound from a client value.</summary>
    public string? ModifiedUser { get; set; }

    /// <summary>Block reason's own bitmap — read-only, grid metadata from <c>BEAS_QSFEHLER</c>.</summary>
    public string? BlockReasonBitmap { get; set; }

    /// <summary>Block reason's own colour id — read-only, grid metadata from <c>BEAS_QSFEHLER</c>.</summary>
    public int? BlockReasonColorId { get; set; }

    /// <summary>Whether this block reason allows release despite a failed test — read-only, same <c>BEAS_QSFEHLER</c> read.</summary>
    public int? BlockReasonReleaseBlock { get; set; }

    /// <summary>The valuation's own bitmap, read-only, the same <c>BEAS_QSVALUATION</c> read that produced <see cref="ValuationText"/>.</summary>
    public string? ValuationBitmap { get; set; }

    /// <summary>The valuation's own colour id, read-only.</summary>
    public int? ValuationColorId { get; set; }

    /// <summary>Derived read-only: the inspection plan group the assigned checks are grouped under — null for a sample with no assigned inspection plan.</summary>
    public string? InspectionPlanGroupId { get; set; }

    /// <summary>The inspection plan group's colour id — read-only.</summary>
    public int? InspectionPlanColorId { get; set; }

    /// <summary>Count of the plan's measured points not yet evaluated; read-only derived count.</summary>
    public int OpenMeasurePoints { get; set; }

    /// <summary>Count of the plan's points whose result is an error; read-only derived count.</summary>
    public int ErrorMeasurePoints { get; set; }

    /// <summary>Count of the plan's release points remaining open; read-only derived count.</summary>
    public int OpenReleasePoints { get; set; }

    /// <summary>Latest change of this sample's quality-control data; read-only derived value (distinct from <see cref="ModifiedTimestamp"/>).</summary>
    public DateTime? LastChange { get; set; }

    /// <summary>Error message of the batch release, stored as <c>BEAS_CHARGENLISTE.FEHLERMELDUNG</c>; <c>string(255)</c>.</summary>
    public string? BatchReleaseError { get; set; }
}
