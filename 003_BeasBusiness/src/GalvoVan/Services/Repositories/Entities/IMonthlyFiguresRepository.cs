/*
 * Declares access to monthly figures keyed by persId, jahr and monat. Get is already scoped to one
 * persId, and create, update and lock changes take the acting user.
 */
using BeasBusiness.Models.MonthlyFigures;

namespace BeasBusiness.Services.Repositories.Entities;

public partial interface IMonthlyFiguresRepository
{
    IQueryable<MonthlyFiguresDto> Get(string persId);
    Task<MonthlyFiguresDto?> GetByKeyAsync(string persId, int jahr, int monat);
    Task<MonthlyFiguresDto> CreateAsync(MonthlyFiguresDto dto, string currentUser);
    Task<MonthlyFiguresDto> UpdateAsync(string persId, int jahr, int monat, MonthlyFiguresDto dto, string currentUser);
    Task DeleteAsync(string persId, int jahr, int monat);
    /// <summary>
    /// Applies one locked flag to a whole batch of key DTOs in a single call and returns a list of
    /// DTOs.
    /// </summary>
    Task<List<MonthlyFiguresDto>> SetLockAsync(IReadOnlyList<MonthlyFiguresKeyDto> keys, bool locked, string currentUser);
}
