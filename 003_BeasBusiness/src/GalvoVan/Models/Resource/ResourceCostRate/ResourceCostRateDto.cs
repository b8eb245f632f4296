/*
 * Carries one cost rate code with fields that match both the cost-rate head entity (description
 * and validity dates) and the per-resource amounts (overhead and full cost), plus the audit
 * stamps.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource.ResourceCostRate;

public class ResourceCostRateDto
{
    /// <summary>
    /// The required modifier makes callers set the code when they construct the object, and
    /// [Required] also fails validation for an empty or whitespace code.
    /// </summary>
    [Required]
    [StringLength(20)]
    public required string CostRate { get; set; }

    public string? Description { get; set; }

    public DateTime? ValidFrom { get; set; }

    public DateTime? ValidTo { get; set; }

    public bool IsAssigned { get; set; }

    public decimal? Overhead { get; set; }

    public decimal? FullCost { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
