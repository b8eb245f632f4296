using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.Forecasts;

/// <summary>
/// Holds the context for forecast line queries.
/// </summary>
public class ForecastsService(BriletroDbContext briletroContext) : IForecastsRepository
{
}
