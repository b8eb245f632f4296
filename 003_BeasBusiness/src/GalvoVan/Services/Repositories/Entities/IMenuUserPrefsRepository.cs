/*
 * Declares per-user menu preferences held as optional override JSON, read, upserted or deleted by
 * user code.
 */
using BeasBusiness.Models.Menu;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMenuUserPrefsRepository
{
    Task<MenuUserPrefDto?> GetByUserAsync(string userCode);
    Task<MenuUserPrefDto> UpsertAsync(string userCode, string? overrideJson);
    Task DeleteByUserAsync(string userCode);
}
