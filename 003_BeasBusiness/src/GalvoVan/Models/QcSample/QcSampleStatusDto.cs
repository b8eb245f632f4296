using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcSample;

/// <summary>
/// The editable flag/block/valuation/notes span of a quality-control sample — the body of
/// <c>PUT /qc-samples/{documentNumber}/{itemCode}/{drawingNumber}/{batchNumber}/{type}</c>.
/// </summary>
public class QcSampleStatusDto
{
    /// <summary>The sample's editable acceptance flag.</summary>
    public string? InspectionFlag { get; set; }

    /// <summary>Whether the current block may be released.</summary>
    public bool? Release { get; set; }

    /// <summary>Which block reason is currently blocking the sample, if any.</summary>
    public string? BlockReasonId { get; set; }

    /// <summary>Which valuation, if any, is currently attached.</summary>
    public string? ValuationId { get; set; }

    /// <summary>The block reason's text.</summary>
    public string? BlockReason { get; set; }

    /// <summary>The free-text note or the valuation's own text.</summary>
    [StringLength(255)]
    public string? ValuationText { get; set; }

    /// <summary>Free-text note, <c>string(100)</c>.</summary>
    [StringLength(100)]
    public string? UDF1 { get; set; }

    /// <summary>Free-text note, <c>string(100)</c>.</summary>
    [StringLength(100)]
    public string? UDF2 { get; set; }

    /// <summary>Free-text note, <c>string(100)</c>.</summary>
    [StringLength(100)]
    public string? UDF3 { get; set; }

    /// <summary>Free-text note, <c>string(100)</c>.</summary>
    [StringLength(100)]
    public string? UDF4 { get; set; }
}
