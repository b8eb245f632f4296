/*
 * Manages group permission rows keyed by a short groupId plus a permission code, with upsert,
 * delete and copy from one group to several groups.
 */
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Services.Repositories.System.Permissions;

public interface IGroupPermissionsRepository
{
    IQueryable<GroupPermissionDto> Get();

    Task<GroupPermissionDto?> GetByKeyAsync(short groupId, string permissionCode, CancellationToken ct = default);

    Task<GroupPermissionDto> UpsertAsync(GroupPermissionDto dto, CancellationToken ct = default);

    Task<bool> DeleteAsync(short groupId, string permissionCode, CancellationToken ct = default);

    /// <summary>
    /// One source group and many targets; the outcome comes back as a single
    /// PermissionCopyResultDto.
    /// </summary>
    Task<PermissionCopyResultDto> CopyAsync(short sourceGroupId, IReadOnlyList<short> targetGroupIds, CancellationToken ct = default);
}
