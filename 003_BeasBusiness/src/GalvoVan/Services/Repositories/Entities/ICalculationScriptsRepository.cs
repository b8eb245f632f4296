/*
 * Read-only calculation scripts as a queryable, plus a lookup by int script id.
 */
using BeasBusiness.Models.CalculationScript;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ICalculationScriptsRepository
{
  IQueryable<CalculationScriptDto> Get();
  Task<CalculationScriptDto?> GetByKeyAsync(int scriptId);
}
