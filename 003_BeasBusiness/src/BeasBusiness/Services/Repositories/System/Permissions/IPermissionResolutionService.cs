using BeasBusiness.Models.Permission;

namespace BeasBusiness.Services.Repositories.System.Permissions;

public interface IPermissionResolutionService
{
    /// <summary>
    /// Resolves a user's effective permission flags across every registered permission.
    /// </summary>
    Task<EffectivePermissionsDto> ResolveEffectivePermissionsAsync(string userCode, CancellationToken ct = default);
}
