using GalvoVan.Models.MonthlyFigures;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>Repository for monthly figures (read-only).</summary>
public interface IMonthlyFiguresRepository
{
    /// <summary>
    /// Read-only query, with no write counterpart.
    /// </summary>
    IQueryable<MonthlyFiguresDto> Get();
}
