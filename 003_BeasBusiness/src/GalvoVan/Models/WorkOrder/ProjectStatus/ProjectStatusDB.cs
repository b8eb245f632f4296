using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BeasStatus;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.ProjectStatus;

/// <summary>
/// Inherits all columns and mapping from BeasStatusDB and adds nothing of its own.
/// </summary>
[NotAuditable("Read-only reference list; project statuses are maintained in the desktop/project master, not via this API.")]
internal class ProjectStatusDB : BeasStatusDB
{
}
