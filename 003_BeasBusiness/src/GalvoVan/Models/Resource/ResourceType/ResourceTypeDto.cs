/*
 * Shapes one resource type for callers, with a code, a description and audit stamps.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource.ResourceType;

public class ResourceTypeDto
{
    /// <summary>
    /// MinLength(1) rejects an empty type code.
    /// </summary>
    [MinLength(1)]
    public required string Code { get; set; }

    public string? Description { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
