/*
 * CRUD contract for shift definitions keyed by schichtId; create and update take the acting user,
 * delete does not.
 */
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IShiftDefinitionsRepository
{
    IQueryable<ShiftDefinitionDto> Get();
    Task<ShiftDefinitionDto?> GetByKeyAsync(string schichtId);
    Task<ShiftDefinitionDto> CreateAsync(ShiftDefinitionDto dto, string currentUser);
    Task<ShiftDefinitionDto> UpdateAsync(string schichtId, ShiftDefinitionDto dto, string currentUser);
    Task DeleteAsync(string schichtId);
}
