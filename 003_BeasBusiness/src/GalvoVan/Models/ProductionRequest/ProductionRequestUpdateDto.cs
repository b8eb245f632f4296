/*
 * Holds the merged production request fields a caller may change. Each field is nullable, and
 * string lengths are bounded by StringLength, for example 20 for the warehouse code, 228 for the
 * bin code and 1 for ShortVariant.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ProductionRequest;

/// <summary>Editable merged fields of a production request.</summary>
public class ProductionRequestUpdateDto
{
    /// <summary>
    /// Quantity and DeliveryDate carry no annotations, so any value, including zero or a negative
    /// quantity, passes model validation here.
    /// </summary>
    public decimal? Quantity { get; set; }

    public DateTime? DeliveryDate { get; set; }
    [StringLength(20)]
    public string? WhsCode { get; set; }
    [StringLength(228)]
    public string? BinCode { get; set; }
    [StringLength(50)]
    public string? ProductionLine { get; set; }
    [StringLength(20)]
    public string? ProductionType { get; set; }
    [StringLength(20)]
    public string? CardCode { get; set; }
    [StringLength(20)]
    public string? Project { get; set; }
    [StringLength(100)]
    public string? Info { get; set; }
    [StringLength(100)]
    public string? AdditionalText { get; set; }
    [StringLength(20)]
    public string? Version { get; set; }
    [StringLength(50)]
    public string? DrawingNumber { get; set; }
    [StringLength(1)]
    public string? ShortVariant { get; set; }
    /// <summary>
    /// The four Udf fields share the same 50-character limit.
    /// </summary>
    [StringLength(50)]
    public string? Udf1 { get; set; }
    [StringLength(50)]
    public string? Udf2 { get; set; }
    [StringLength(50)]
    public string? Udf3 { get; set; }
    [StringLength(50)]
    public string? Udf4 { get; set; }
}
