/*
 * Manages user permission rows keyed by a short userId plus a permission code, with upsert, delete
 * and copy from one user to several users.
 */
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Services.Repositories.System.Permissions;

public interface IUserPermissionsRepository
{
    IQueryable<UserPermissionDto> Get();

    Task<UserPermissionDto?> GetByKeyAsync(short userId, string permissionCode, CancellationToken ct = default);

    Task<UserPermissionDto> UpsertAsync(UserPermissionDto dto, CancellationToken ct = default);

    Task<bool> DeleteAsync(short userId, string permissionCode, CancellationToken ct = default);

    /// <summary>
    /// One source user and many targets; the outcome comes back as a single
    /// PermissionCopyResultDto.
    /// </summary>
    Task<PermissionCopyResultDto> CopyAsync(short sourceUserId, IReadOnlyList<short> targetUserIds, CancellationToken ct = default);
}
