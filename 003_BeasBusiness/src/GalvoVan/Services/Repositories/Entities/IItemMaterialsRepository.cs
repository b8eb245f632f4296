using BeasBusiness.Models.Item.ItemMaterial;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for item materials (<c>S_Material</c>).
/// </summary>
public interface IItemMaterialsRepository
{
    IQueryable<ItemMaterialDto> Get();
    /// <summary>
    /// Keyed by (itemCode, positionId). Positions shift on insert-after, delete and renumber, so
    /// don't hold a positionId across those calls.
    /// </summary>
    Task<ItemMaterialDto?> GetByKeyAsync(string itemCode, int positionId);

    /// <param name="insertAfterPositionId">
    /// The FORMULAR "new" form switch (C_OBJECT = '004'): insert directly after
    /// this row (<c>PositionId + 1</c>) and renumber the rows below — the
    /// <c>SUB_NEW_MATERIAL_INSERT_LINE</c> twig (<c>SUB_STUECKLISTEN.ABA</c>).
    /// <c>null</c> appends at the end (<c>SUB_NEW_MATERIAL</c>).
    /// </param>
    Task<ItemMaterialDto> CreateAsync(ItemMaterialDto dto, string currentUser, int? insertAfterPositionId = null);

    /// <summary>
    /// Update addresses the row by its current position. Reread the position ids after any call
    /// that renumbers.
    /// </summary>
    Task<ItemMaterialDto> UpdateAsync(string itemCode, int positionId, ItemMaterialDto dto, string currentUser);

    /// <summary>
    /// The FORMULAR delete action: deletes the row and renumbers the rows below.
    /// </summary>
    Task DeleteAsync(string itemCode, int positionId, string currentUser);

    /// <summary>
    /// Resequence the BOM: sort the rows by their current <c>PositionId</c> and
    /// rewrite them to 1..n in steps of 1.
    /// </summary>
    Task RenumberAsync(string itemCode, string currentUser);
}
