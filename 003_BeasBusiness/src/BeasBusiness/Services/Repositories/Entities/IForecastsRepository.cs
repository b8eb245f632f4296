/*
 * Exposes forecasts only as a composable query, with no write operations.
 */
using BeasBusiness.Models.Forecast;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IForecastsRepository
    {
        IQueryable<ForecastDto> Get();
    }
}
