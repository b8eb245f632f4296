/*
 * Code-keyed CRUD over raw materials as RawMaterialDto; Update takes the key separately from the
 * DTO, and create and update receive the acting user.
 */
using BeasBusiness.Models.Item.RawMaterial;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IRawMaterialsRepository
{
    IQueryable<RawMaterialDto> Get();
    Task<RawMaterialDto> GetByKeyAsync(string code);
    Task<RawMaterialDto> CreateAsync(RawMaterialDto dto, string currentUser);
    Task<RawMaterialDto> UpdateAsync(string code, RawMaterialDto dto, string currentUser);
    Task DeleteAsync(string code);
}
