/*
 * Declares resolving the effective menu for a user code; the result may be null.
 */
using BeasBusiness.Models.Menu;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMenuResolutionService
{
    Task<EffectiveMenuDto?> ResolveForUserAsync(string userCode);
}
