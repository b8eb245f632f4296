/*
 * Shapes one directed transit time between two resources. A separate class carries the default and
 * minimum transit times.
 */
namespace BeasBusiness.Models.Resource.TransitTime;

public class TransitTimeDto
{
    public required string SourceResourceId { get; set; }
    public required string DestinationResourceId { get; set; }
    public decimal? TransitTime { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Both values are non-nullable decimals, so they are 0 when not set.
/// </summary>
public class TransitTimeDefaultDto
{
    public decimal DefaultTransitTime { get; set; }
    public decimal MinimumTransitTime { get; set; }
}
