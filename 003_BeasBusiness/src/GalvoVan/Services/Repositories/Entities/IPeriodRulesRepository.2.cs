/*
 * Declares a queryable read, a key lookup, and create, update and delete for period rules keyed by
 * the string stdRglId.
 */
using BeasBusiness.Models.PeriodRule;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPeriodRulesRepository
{
    IQueryable<PeriodRuleDto> Get();

    Task<PeriodRuleDto?> GetByKeyAsync(string stdRglId);

    Task<PeriodRuleDto> CreateAsync(PeriodRuleDto dto, string currentUser);

    Task<PeriodRuleDto?> UpdateAsync(string stdRglId, PeriodRuleDto dto, string currentUser);

    Task DeleteAsync(string stdRglId);
}
