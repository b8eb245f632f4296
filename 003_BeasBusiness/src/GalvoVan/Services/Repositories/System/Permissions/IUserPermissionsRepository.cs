/*
 * Declares per-user permission access keyed by a short user ID plus a permission code: listing,
 * lookup, upsert, delete and copy.
 */
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Services.Repositories.System.Permissions;

public interface IUserPermissionsRepository
{
	IQueryable<UserPermissionDto> Get();

	Task<UserPermissionDto?> GetByKeyAsync(short userId, string permissionCode, CancellationToken ct = default);

	Task<UserPermissionDto?> UpsertAsync(UserPermissionDto dto, CancellationToken ct = default);

	Task<bool> DeleteAsync(short userId, string permissionCode, CancellationToken ct = default);

	/// <summary>
	/// Copies one source user's permissions to every ID in the target list and returns a single
	/// result for the whole operation.
	/// </summary>
	Task<PermissionCopyResultDto> CopyAsync(
		short sourceUserId,
		IReadOnlyList<short> targetUserIds,
		CancellationToken ct = default);
}
