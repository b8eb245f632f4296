using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ResourceGroup;

public class ResourceGroupDto
{
    /// <summary>
    /// MinLength(1) rejects an empty code, but the 30-character limit from the entity is not
    /// repeated here.
    /// </summary>
    [MinLength(1)]
    public required string Code { get; set; }
    public string? Description { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
    public int? OptimizedSort { get; set; }
    public string? BitmapId { get; set; }
    public int? ColorId { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    // Calculated capacity fields — not stored in the DB, calculated at runtime.
    public int ResourceCount { get; set; }
    /// <summary>
    /// These capacity figures are computed per request, so values sent in by a client are not
    /// stored.
    /// </summary>
    public decimal PlannedCapacityHours { get; set; }
    public decimal ActualCapacityHours { get; set; }
    public bool Planned { get; set; }
    /// <summary>
    /// IsOverloaded is set by the calculation and is not derived from the fields here.
    /// </summary>
    public bool IsOverloaded { get; set; }

    /// <summary>Code of the layer's own placeholder resource, null if this
    /// layer has no placeholder resource of its own yet.</summary>
    public string? PlaceholderCode { get; set; }

    /// <summary>Its `OPTIMIZED_ID`, null if there is no placeholder of its
    /// own for this layer yet.</summary>
    public int? PlaceholderOptimizedId { get; set; }
}
