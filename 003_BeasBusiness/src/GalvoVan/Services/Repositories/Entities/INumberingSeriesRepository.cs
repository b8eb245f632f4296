using GalvoVan.Models.NumberingSeries;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source.
/// </summary>
public interface INumberingSeriesRepository
{
    IQueryable<NumberingSeriesDto> Get();
}
