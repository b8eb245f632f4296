using BeasBusiness.Models.ApsScenario;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only access to the APS scenarios.
/// </summary>
public interface IApsScenariosRepository
{
  IQueryable<ApsScenarioDto> Get();
  /// <summary>
  /// Null when no scenario has this id; there are no writes.
  /// </summary>
  Task<ApsScenarioDto?> GetByKeyAsync(string id);
}
