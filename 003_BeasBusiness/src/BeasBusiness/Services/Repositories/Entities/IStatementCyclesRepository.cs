using BeasBusiness.Models.StatementCycle;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Statement cycles; exactly one of them can be the active assignment.
/// </summary>
public interface IStatementCyclesRepository
{
    IQueryable<StatementCycleDto> Get();
    Task<StatementCycleDto?> GetByKeyAsync(string code);
    Task<StatementCycleDto> CreateAsync(StatementCycleDto dto, string currentUser);
    Task<StatementCycleDto> UpdateAsync(string code, StatementCycleDto dto, string currentUser);
    /// <summary>
    /// Deletion takes only the code and no acting user.
    /// </summary>
    Task DeleteAsync(string code);

    /// <summary>Cycle code of the instance-wide active assignment (QCSA.DocEntry = 1), or null.</summary>
    Task<string?> GetActiveCodeAsync();

    /// <summary>Exclusively sets the active cycle (clears the flag of all others).</summary>
    Task SetActiveCodeAsync(string code);
}
