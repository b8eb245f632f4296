using BeasBusiness.Models.Permission;

namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Which users — by their effective levels — stand on the administrative side
/// of the Beas system: superusers and those with write access to an admin
/// resource.
/// </summary>
internal static class AutoLoginAdministrators
{
    private const string AdminResourcePrefix = "admin.";

    /// <summary>
    /// Only an exact write code counts; a claim-level read on an "admin." resource does not make a
    /// user an administrator, and the prefix test ignores case.
    /// </summary>
    public static bool IsAdministrator(EffectivePermissionsDto permissions) =>
        permissions.IsSuperuser ||
        permissions.Levels.Any(level =>
            level.Key.StartsWith(AdminResourcePrefix, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(level.Value, AccessLevel.Write.ToCode(), StringComparison.OrdinalIgnoreCase));
}
