/*
 * Read-only contract exposing time types as a composable query.
 */
using BeasBusiness.Models.TimeType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ITimeTypesRepository
{
    IQueryable<TimeTypeDto> Get();
}
