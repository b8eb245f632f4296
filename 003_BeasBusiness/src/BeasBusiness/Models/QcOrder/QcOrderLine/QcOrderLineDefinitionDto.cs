/*
 * Describes the specification of one QC order line as a caller supplies it: no key, measurement or
 * release-result fields, and only UDF1 to UDF4. Its validation lengths equal the matching
 * QcOrderLineDB column lengths, and QualityStandardId is the only required member.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.QcOrder.QcOrderLine;

public class QcOrderLineDefinitionDto
{
    [StringLength(20)]
    public string? PositionText { get; set; }
    public int? SortId { get; set; }
    [Required]
    [StringLength(50)]
    public string QualityStandardId { get; set; } = null!;
    public string? Description { get; set; }
    [StringLength(1)]
    public string? Type { get; set; }
    [StringLength(255)]
    public string? QcPickList { get; set; }
    public decimal? MinValue { get; set; }
    public decimal? TargetValue { get; set; }
    public decimal? MaxValue { get; set; }
    [StringLength(20)]
    public string? UnitOfMeasure { get; set; }
    public int? ManualRelease { get; set; }
    public int? ReleaseAutomatic { get; set; }
    [StringLength(1)]
    public string? Relevant { get; set; }
    [StringLength(1)]
    public string? PrintFlag { get; set; }
    [StringLength(20)]
    public string? ToolId { get; set; }
    [StringLength(20)]
    public string? GroupId { get; set; }
    [StringLength(50)]
    public string? Bitmap { get; set; }
    public int? ColorId { get; set; }

    [StringLength(100)]
    public string? UDF1 { get; set; }
    [StringLength(100)]
    public string? UDF2 { get; set; }
    [StringLength(100)]
    public string? UDF3 { get; set; }
    [StringLength(100)]
    public string? UDF4 { get; set; }
}
