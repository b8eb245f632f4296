using BeasBusiness.Models.Permission;

namespace BeasBusiness.Others.Permissions;

/// <summary>
/// Process-lifetime view of the self-registered permission resources — the
/// resource list, the CLR-type → resource mapping, and
/// the per-resource max grantable level.
/// </summary>
public interface IPermissionRegistry
{
    /// <summary>All registered resources, unfiltered — the catalog source.</summary>
    IReadOnlyList<PermissionInfo> GetAll();

    /// <summary>
    /// Resolve a resource from a CLR entity type, walking up the inheritance
    /// chain. Returns null when nothing in the chain is a registered resource.
    /// </summary>
    string? GetResourceForType(Type clrType);

    /// <summary>
    /// The highest level a group may be granted on <paramref name="resource"/>.
    /// Defaults to <see cref="AccessLevel.FullControl"/> for an unregistered
    /// resource.
    /// </summary>
    AccessLevel GetMaxGrantableLevel(string resource);
}
