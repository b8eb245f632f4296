using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GalvoVan.Models.Audit;
using GalvoVan.Models.BriletroStatus;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Models.WorkOrder.ProjectStatus;

/// <summary>
/// Inherits all columns and mapping from BriletroStatusDB and adds nothing of its own.
/// </summary>
[NotAuditable("Read-only reference list; project statuses are maintained in the desktop/project master, not via this API.")]
internal class ProjectStatusDB : BriletroStatusDB
{
}
