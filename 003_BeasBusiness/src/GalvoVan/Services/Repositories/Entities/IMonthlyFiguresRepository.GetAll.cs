using BeasBusiness.Models.MonthlyFigures;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for monthly figures (read-only).</summary>
public partial interface IMonthlyFiguresRepository
{
    /// <summary>
    /// Read-only query, with no write counterpart.
    /// </summary>
    IQueryable<MonthlyFiguresDto> Get();
}
