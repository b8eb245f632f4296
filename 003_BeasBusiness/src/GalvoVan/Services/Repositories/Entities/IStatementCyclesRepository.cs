/*
 * Contract for statement cycles keyed by a string code. It offers queryable reads, a lookup,
 * create, update and delete, and a way to get and set the code marked as active.
 */
using BeasBusiness.Models.StatementCycle;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IStatementCyclesRepository {
    IQueryable<StatementCycleDto> Get();
    Task<StatementCycleDto> GetByKeyAsync(string code);
    Task<StatementCycleDto> CreateAsync(StatementCycleDto dto, string currentUser);
    Task<StatementCycleDto> UpdateAsync(string code, StatementCycleDto dto, string currentUser);
    Task DeleteAsync(string code);
    /// <summary>
    /// The result is nullable, so callers must handle the case where no active code comes back.
    /// </summary>
    Task<string?> GetActiveCodeAsync();
    Task SetActiveCodeAsync(string code);
}
