using BeasBusiness.Models.Permission;

namespace BeasBusiness.Services.Repositories.System.Permissions;

/// <summary>
/// Group-level permission rows, keyed by (groupId, permissionCode).
/// </summary>
public interface IGroupPermissionsRepository
{
	/// <summary>
	/// Queryable list of all group permission rows.
	/// </summary>
	IQueryable<GroupPermissionDto> Get();

	/// <summary>
	/// Null means no row exists for the key.
	/// </summary>
	Task<GroupPermissionDto?> GetByKeyAsync(short groupId, string permissionCode, CancellationToken ct = default);

	/// <summary>
	/// Upsert semantics: if a row exists for the key, replaces permission_permissions, permission_message
	/// and mod_date; otherwise inserts a new row. Always stamps mod_user = current user (Program.User).
	/// </summary>
	Task<GroupPermissionDto?> UpsertAsync(GroupPermissionDto dto, CancellationToken ct = default);

	/// <summary>
	/// False means no row matched the key.
	/// </summary>
	Task<bool> DeleteAsync(short groupId, string permissionCode, CancellationToken ct = default);

	/// <summary>
	/// Copies the source group's rows to each target group; the per-target outcome is reported in
	/// the result DTO.
	/// </summary>
	Task<PermissionCopyResultDto> CopyAsync(
		short sourceGroupId,
		IReadOnlyList<short> targetGroupIds,
		CancellationToken ct = default);
}
