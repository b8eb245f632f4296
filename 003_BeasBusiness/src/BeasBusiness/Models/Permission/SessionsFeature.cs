namespace BeasBusiness.Models.Permission;

/// <summary>
/// Active sessions. Read-only marker resource.
/// </summary>
[PermissionResource("sessions", Category = "System", Module = "Sessions", ReadOnly = true)]
public sealed class SessionsFeature
{
}
