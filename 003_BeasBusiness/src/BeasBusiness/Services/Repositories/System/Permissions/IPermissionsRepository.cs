using BeasBusiness.Models.Permission;

namespace BeasBusiness.Services.Repositories.System.Permissions;

public interface IPermissionsRepository
{
    IQueryable<PermissionDto> Get();

    /// <summary>
    /// Idempotent registry seed: inserts the permission rows that are not present yet.
    /// </summary>
    Task EnsureRegistryEntriesAsync(CancellationToken ct = default);

    Task<PermissionDto> CreateAsync(PermissionDto dto, CancellationToken ct = default);

    /// <summary>
    /// Null when no permission exists with that code.
    /// </summary>
    Task<PermissionDto?> UpdateAsync(string code, PermissionDto dto, CancellationToken ct = default);

    /// <summary>
    /// False when there was nothing to delete.
    /// </summary>
    Task<bool> DeleteAsync(string code, CancellationToken ct = default);
}
