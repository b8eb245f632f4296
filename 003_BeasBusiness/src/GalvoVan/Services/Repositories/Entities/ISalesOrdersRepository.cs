/*
 * Read-only sales orders: a composable query and a lookup by docEntry.
 */
using BeasBusiness.Models.SalesOrder;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ISalesOrdersRepository
{
    IQueryable<SalesOrderDto> Get();
    Task<SalesOrderDto> GetByKeyAsync(int docEntry);
}
