/*
 * Read-only contract exposing time operators as a composable query.
 */
using BeasBusiness.Models.TimeOperator;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ITimeOperatorsRepository
{
    IQueryable<TimeOperatorDto> Get();
}
