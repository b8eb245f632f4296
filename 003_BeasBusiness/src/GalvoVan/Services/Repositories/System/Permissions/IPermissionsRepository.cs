using BeasBusiness.Models.Permission;

namespace BeasBusiness.Services.Repositories.System.Permissions;

/// <summary>
/// Permission code catalog.
/// </summary>
public interface IPermissionsRepository
{
	IQueryable<PermissionDto> Get();

	/// <summary>
	/// Idempotent boot helper — registers Company EDIT permission codes and also
	/// the Audit & History catalog rows used by ErrorLog, AuditLogs, and AuditConfigs.
	/// These permissions are not user-facing data and should show as supported even
	/// on legacy databases that have not backfilled the rows yet.
	/// </summary>
	Task EnsureRegistryEntriesAsync(CancellationToken ct = default);

	/// <summary>
	/// Nullable result, so a create may return null.
	/// </summary>
	Task<PermissionDto?> CreateAsync(PermissionDto dto, CancellationToken ct = default);

	/// <summary>
	/// The code in the path identifies the row; the result is nullable.
	/// </summary>
	Task<PermissionDto?> UpdateAsync(string code, PermissionDto dto, CancellationToken ct = default);

	/// <summary>
	/// False means the code was not found.
	/// </summary>
	Task<bool> DeleteAsync(string code, CancellationToken ct = default);
}
