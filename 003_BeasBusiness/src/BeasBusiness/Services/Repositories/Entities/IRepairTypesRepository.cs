/*
 * CRUD contract for repair types keyed by code, with the acting user passed to create and update
 * but not to delete.
 */
using BeasBusiness.Models.RepairType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IRepairTypesRepository
{
    IQueryable<RepairTypeDto> Get();
    Task<RepairTypeDto?> GetByKeyAsync(string code);
    Task<RepairTypeDto> CreateAsync(RepairTypeDto dto, string currentUser);
    Task<RepairTypeDto> UpdateAsync(string code, RepairTypeDto dto, string currentUser);
    Task DeleteAsync(string code);
}
