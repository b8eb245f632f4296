/*
 * Declares create, read, update and delete access to material groups keyed by a string code. The
 * keyed read may return null, and create and update take the acting user.
 */
using BeasBusiness.Models.Item.MaterialGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMaterialGroupsRepository
{
    IQueryable<MaterialGroupDto> Get();
    Task<MaterialGroupDto?> GetByKeyAsync(string code);
    Task<MaterialGroupDto> CreateAsync(MaterialGroupDto dto, string currentUser);
    Task<MaterialGroupDto> UpdateAsync(string code, MaterialGroupDto dto, string currentUser);
    Task DeleteAsync(string code);
}
