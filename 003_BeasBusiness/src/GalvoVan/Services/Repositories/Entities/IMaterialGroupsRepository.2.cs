/*
 * Declares a queryable read, a lookup by string code, and create, update and delete for material
 * groups.
 */
using BeasBusiness.Models.Item.MaterialGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMaterialGroupsRepository
{
    IQueryable<MaterialGroupDto> Get();

    Task<MaterialGroupDto?> GetByKeyAsync(string code);

    Task<MaterialGroupDto> CreateAsync(MaterialGroupDto dto, string currentUser);

    /// <summary>
    /// Create and update take the acting user; delete does not.
    /// </summary>
    Task<MaterialGroupDto?> UpdateAsync(string code, MaterialGroupDto dto, string currentUser);

    Task DeleteAsync(string code);
}
