using BeasBusiness.Models.Permission;

namespace BeasBusiness.Others.Permissions;

/// <summary>
/// The list of permission resources and their entity mapping.
/// </summary>
public interface IPermissionRegistry
{
  /// <summary>
  /// GetResourceForType yields the resource string that GetMaxGrantableLevel takes. A null result
  /// has no level.
  /// </summary>
  IReadOnlyList<PermissionInfo> GetAll();

  /// <summary>The resource an entity goes under, or null for an unmapped entity.</summary>
  string? GetResourceForType(Type clrType);

  /// <summary>
  /// The highest grantable level for a resource.
  /// </summary>
  AccessLevel GetMaxGrantableLevel(string resource);
}
