/*
 * Validation shape of a project status, with a non-empty StatusId and an optional PercentId in the
 * range 0 to 100.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.ProjectStatus;

public class ProjectStatusDto
{
    [MinLength(1)]
    public required string StatusId { get; set; }
    
    public string? Description { get; set; }

    /// <summary>
    /// Range accepts null, so a missing PercentId passes.
    /// </summary>
    [Range(0, 100)]
    public int? PercentId { get; set; }

    public int? SortId { get; set; }
}
