/*
 * Exposes every forecast as an untracked, read-only query already projected to ForecastDto, so
 * callers can filter or page it further before it executes.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Forecasts;

public class ForecastsService(BeasDbContext beasContext) : IForecastsRepository
{
    public IQueryable<global::BeasBusiness.Models.Forecast.ForecastDto> Get() => beasContext.Forecasts.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Forecast.ForecastMapper.FromDbToDto);
}
