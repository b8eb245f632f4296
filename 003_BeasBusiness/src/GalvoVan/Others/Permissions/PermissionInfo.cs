/*
 * Immutable description of one permission resource and its grantable scope.
 */
namespace BeasBusiness.Others.Permissions;

public sealed record PermissionInfo(
    string Code,
    string Resource,
    string Category,
    string Module,
    string Description,
    bool SupportsFullControl
);
