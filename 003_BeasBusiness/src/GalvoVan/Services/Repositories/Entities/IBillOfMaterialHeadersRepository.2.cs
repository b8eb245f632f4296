/*
 * Declares create, read, update and delete operations for bill-of-materials headers. itemCode is
 * the only key that lookups, updates and deletes take, so each item code addresses one header.
 */
using BeasBusiness.Models.BillOfMaterialHeader;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for bill-of-materials headers (<c>S_StuecklistKopf</c>).
/// </summary>
public interface IBillOfMaterialHeadersRepository
{
    /// <summary>
    /// Composable query for listing headers; single-item reads go through GetByKeyAsync.
    /// </summary>
    IQueryable<BillOfMaterialHeaderDto> Get();
    Task<BillOfMaterialHeaderDto?> GetByKeyAsync(string itemCode);
    Task<BillOfMaterialHeaderDto> CreateAsync(BillOfMaterialHeaderDto dto, string currentUser);
    Task<BillOfMaterialHeaderDto> UpdateAsync(string itemCode, BillOfMaterialHeaderDto dto, string currentUser);
    Task DeleteAsync(string itemCode);
}
