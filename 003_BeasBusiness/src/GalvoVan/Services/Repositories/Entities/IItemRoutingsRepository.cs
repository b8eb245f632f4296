using BeasBusiness.Models.Item.ItemRouting;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository interface for item routings (bill of resources).
/// Business logic only depends on this interface; HANA specifics live in the concrete repository.
/// </summary>
public interface IItemRoutingsRepository
{
    // ==================== Standard OData ====================

    IQueryable<ItemRoutingDto> Get();

    /// <summary>
    /// The key is ItemCode plus Position, and Position changes after an insert-after or a renumber,
    /// so a stored key can go stale.
    /// </summary>
    Task<ItemRoutingDto?> GetByKeyAsync(string itemCode, int positionId);

    // ==================== CRUD ====================

    /// <param name="insertAfterPositionId">
    /// Optional – if set, the new position is inserted directly after the
    /// item with this <c>Position</c> (= <c>PositionId</c> in DTO) and all subsequent positions are shifted up.
    /// Otherwise the new item is appended to the end with the next free number.
    /// </param>
    Task<ItemRoutingDto> CreateAsync(ItemRoutingDto dto, string currentUser, int? insertAfterPositionId = null);

    /// <summary>
    /// Returns null when no row matches the key, so callers can tell "not found" apart from a
    /// failed write.
    /// </summary>
    Task<ItemRoutingDto?> UpdateAsync(string itemCode, int positionId, ItemRoutingDto dto, string currentUser);

    /// <summary>
    /// Deleting leaves a gap in the Position sequence; RenumberAsync closes it again.
    /// </summary>
    Task DeleteAsync(string itemCode, int positionId, string currentUser);

    // ==================== Batch ====================

    /// <summary>
    /// Sorts all items of an item by Position ascending (ties by ALTER_DATE descending)
    /// and renumbers them contiguously from 1, updating <c>ALTER_DATE</c> and
    /// <c>ALTER_USER</c>.
    /// </summary>
    Task RenumberAsync(string itemCode, string currentUser);
}
