using BeasBusiness.Models.Menu;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Resolves the effective menu for a user from preset assignments and overrides.</summary>
public interface IMenuResolutionService
{
    /// <summary>
    /// Returns null when no menu can be resolved for the user.
    /// </summary>
    Task<EffectiveMenuDto?> ResolveForUserAsync(string userCode);
}
