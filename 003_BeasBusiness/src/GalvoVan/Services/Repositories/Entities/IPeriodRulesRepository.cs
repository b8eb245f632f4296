/*
 * Declares create, read, update and delete access to period rules keyed by a string stdRglId. The
 * keyed read may return null, and create and update take the acting user.
 */
using BeasBusiness.Models.PeriodRule;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPeriodRulesRepository
{
    IQueryable<PeriodRuleDto> Get();
    Task<PeriodRuleDto?> GetByKeyAsync(string stdRglId);
    Task<PeriodRuleDto> CreateAsync(PeriodRuleDto dto, string currentUser);
    Task<PeriodRuleDto> UpdateAsync(string stdRglId, PeriodRuleDto dto, string currentUser);
    Task DeleteAsync(string stdRglId);
}
