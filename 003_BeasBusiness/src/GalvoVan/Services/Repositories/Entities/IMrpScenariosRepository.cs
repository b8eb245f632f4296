/*
 * Declares access to MRP scenarios keyed by an integer id. Besides create, update, copy and
 * delete, it offers period, default and planning-end lookups. Create and update accept a force
 * flag that defaults to false.
 */
using BeasBusiness.Models.MrpScenario;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMrpScenariosRepository
{
    IQueryable<MrpScenarioDto> Get();
    Task<MrpScenarioDto?> GetByKeyAsync(int id);
    Task<MrpScenarioPeriodsDto> GetPeriodsAsync(int id);
    Task<MrpScenarioDto?> GetDefaultsAsync(CancellationToken ct);
    /// <summary>
    /// Both the day count and the end date are nullable, so a caller may pass either one or
    /// neither.
    /// </summary>
    Task<MrpPlanningEndDto> GetPlanningEndAsync(int? planningEndDays, DateTime? planningEndDate, CancellationToken ct);
    Task<MrpScenarioDto> CreateAsync(MrpScenarioDto dto, bool force = false);
    Task<MrpScenarioDto> UpdateAsync(int id, MrpScenarioDto dto, bool force = false);
    /// <summary>
    /// Copies the scenario with the given id, using a suffix supplied by the caller.
    /// </summary>
    Task<MrpScenarioDto> CopyAsync(int id, string copySuffix);
    Task DeleteAsync(int id);
}
