/*
 * Read-only contract that exposes time operator records as a composable query.
 */
using BeasBusiness.Models.TimeOperator;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ITimeOperatorsRepository {
    IQueryable<TimeOperatorDto> Get();
}
