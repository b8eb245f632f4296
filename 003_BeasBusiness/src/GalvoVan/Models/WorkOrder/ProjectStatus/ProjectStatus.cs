/*
 * Project statuses: the database class adds nothing to BeasStatusDB and is excluded from auditing,
 * while the DTO carries id, description, percent and sort values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BeasStatus;
using BeasBusiness.Models.Permission;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.ProjectStatus;

/// <summary>
/// Inherits all columns from BeasStatusDB and adds none of its own.
/// </summary>
[NotAuditable("Read-only reference list; project statuses are maintained in the desktop/project master, not via this API.")]
internal class ProjectStatusDB : BeasStatusDB
{
}

public class ProjectStatusDto
{
    [MinLength(1)]
    public required string StatusId { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// Accepts 0 through 100 inclusive; a null PercentId passes, since Range skips null values.
    /// </summary>
    [Range(0,100)]
    public int? PercentId { get; set; }

    public int? SortId { get; set; }
}
