using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GalvoVan.Models.Audit;
using GalvoVan.Models.BriletroShared.Id;
using GalvoVan.Models.BriletroStatus;
using GalvoVan.Models.Permission;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Models.WorkOrder.ProjectStatus;

/// <summary>
/// Inherits all columns from BriletroStatusDB and adds none of its own.
/// </summary>
[NotAuditable("Read-only reference list; project statuses are maintained in the desktop/project master, not via this API.")]
internal class ProjectStatusDB : BriletroStatusDB
{
}

public class ProjectStatusDto
{
    [MinLength(1)]
    public required string StatusId { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// PercentId is limited to 0 to 100 when validation runs; null is allowed.
    /// </summary>
    [Range(0,100)]
    public int? PercentId { get; set; }

    public int? SortId { get; set; }
}
