/*
 * CRUD contract for raw material items keyed by string code; the lookup can yield null, and create
 * and update take the acting user.
 */
using BeasBusiness.Models.Item.RawMaterial;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IRawMaterialsRepository
{
    IQueryable<RawMaterialDto> Get();
    Task<RawMaterialDto?> GetByKeyAsync(string code);
    Task<RawMaterialDto> CreateAsync(RawMaterialDto dto, string currentUser);
    Task<RawMaterialDto> UpdateAsync(string code, RawMaterialDto dto, string currentUser);
    Task DeleteAsync(string code);
}
