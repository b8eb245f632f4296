using BeasBusiness.Models.Item;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository interface for item master data.
/// Business logic only depends on this interface; HANA specifics live in the concrete repository.
/// </summary>
public interface IItemsRepository
{
    // ==================== Standard OData ====================

    IQueryable<ItemDto> Get();

    /// <summary>
    /// Returns null for an unknown itemCode.
    /// </summary>
    Task<ItemDto?> GetByKeyAsync(string itemCode);

    // ==================== CRUD ====================

    Task<ItemDto> CreateAsync(ItemDto dto, string sapSessionId);

    /// <summary>
    /// Creates an article with just code and name. All other fields are set OUTSIDE the
    /// SAP DI API to defaults from settings with INSERT/UPDATE (like
    /// the remaining numeric fields, only ItemCode and ItemName come from the user).
    /// Default source: <see cref="BeasBusiness.Settings.AppSettings.DefaultItemFields"/>.
    /// </summary>
    Task<ItemDto> CreateQuickAsync(string itemCode, string itemName, string sapSessionId);

    /// <summary>
    /// Takes a SAP session id, not a user name, because writes go through the SAP session.
    /// </summary>
    Task<ItemDto?> UpdateAsync(string itemCode, ItemDto dto, string sapSessionId);

    /// <summary>
    /// Also needs the SAP session id, so item deletes are bound to that session just like item
    /// writes.
    /// </summary>
    Task DeleteAsync(string itemCode, string sapSessionId);
}
