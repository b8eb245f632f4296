using BeasBusiness.Models.NumberingSeries;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository interface for number ranges.</summary>
public interface INumberingSeriesRepository
{
    /// <summary>
    /// Read-only query, with no write counterpart.
    /// </summary>
    IQueryable<NumberingSeriesDto> Get();
}
