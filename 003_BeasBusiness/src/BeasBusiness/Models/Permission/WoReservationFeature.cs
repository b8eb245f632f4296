namespace BeasBusiness.Models.Permission;

/// <summary>
/// Authorizes work order material reservation; Full Control reserves and deletes.
/// </summary>
[PermissionResource(
    "wo-reservation",
    Category = "Production",
    Module = "Operations",
    Description = "Work order material reservation — Full Control reserves and deletes")]
public sealed class WoReservationFeature
{
}
