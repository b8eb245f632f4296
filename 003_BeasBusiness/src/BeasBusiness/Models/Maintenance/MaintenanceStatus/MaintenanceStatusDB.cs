/*
 * Maintenance status entity that takes all of its columns and mapping from BeasStatus.BeasStatusDB
 * and adds only the audit and permission attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Maintenance.MaintenanceStatus
{
    [Audit.Auditable("MaintenanceStatus", Category = "Service")]
    [PermissionResource("maintenance-statuses", Category = "Service", Module = "Maintenance")]
    internal class MaintenanceStatusDB : BeasStatus.BeasStatusDB
    {
    }
}
