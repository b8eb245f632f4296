/*
 * Reads, upserts and deletes a single preference entry per user code, holding optional override
 * JSON.
 */
using BeasBusiness.Models.Menu;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for per-user menu preferences (<c>MKQ_MENU_USER_PREF</c>).</summary>
public interface IMenuUserPrefsRepository
{
    Task<MenuUserPrefDto?> GetByUserAsync(string userCode);
    /// <summary>
    /// The override JSON may be null.
    /// </summary>
    Task<MenuUserPrefDto?> UpsertAsync(string userCode, string? overrideJson);
    Task DeleteByUserAsync(string userCode);
}
