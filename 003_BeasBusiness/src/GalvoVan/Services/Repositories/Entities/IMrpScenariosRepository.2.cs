/*
 * Keys scenarios by an integer id, and none of the writes takes a current user name.
 */
using BeasBusiness.Models.MrpScenario;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for MRP scenarios (master data with CRUD).</summary>
public interface IMrpScenariosRepository
{
    IQueryable<MrpScenarioDto> Get();
    Task<MrpScenarioDto?> GetByKeyAsync(int id);
    Task<MrpScenarioDto> CreateAsync(MrpScenarioDto dto);
    /// <summary>
    /// Update may return null, while create always yields a DTO.
    /// </summary>
    Task<MrpScenarioDto?> UpdateAsync(int id, MrpScenarioDto dto);
    Task DeleteAsync(int id);
}
