using BeasBusiness.Models.Permission;

namespace BeasBusiness.Services.Repositories.System.Permissions;

/// <summary>
/// Merges group and user permission scopes into effective rights.
/// </summary>
public interface IPermissionResolutionService
{
	/// <summary>
	/// Computes the effective permissions for a single user by walking:
	/// 1. permission_default rows where scope='*' or scope='@usergroup' AND supplied_id = user's group
	/// 2. permission_default rows where scope='@user' AND supplied_id = this user
	/// 3. For each: if resource is an ENTITY (permission_permissions.person_flag = 0), the union of its
	///    actions becomes granted; the auto-expand rule kicks in (Delete implies Delete + Update + AddNew + FormView)
	/// 4. For each: if resource is a FORM (permission_permissions.person_flag = 1), the action value
	///    (0 Denied / 1 ReadOnly / 2 FullControl) is resolved by last writer wins — user scope overrides group scope
	/// 5. Always stamps UserCode = BootstrapAdmin with FullControl on every permission like 'SYS%'
	///    (the recovery lock — cannot be revoked even with a row in permission_default)
	/// </summary>
	Task<EffectivePermissionsDto> ResolveEffectivePermissionsAsync(string userCode, CancellationToken ct = default);
}
