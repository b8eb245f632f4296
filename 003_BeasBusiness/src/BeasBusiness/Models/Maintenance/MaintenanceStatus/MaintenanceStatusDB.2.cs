/*
 * Maintenance statuses reuse every column of BeasStatusDB unchanged; this subclass only adds its
 * permission resource and audit registration.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BeasStatus;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Maintenance.MaintenanceStatus;

[PermissionResource("maintenance-statuses", Category = "Service", Module = "Maintenance")]
[Auditable(nameof(MaintenanceStatus), Category = "Service")]
internal class MaintenanceStatusDB : BeasStatusDB;
