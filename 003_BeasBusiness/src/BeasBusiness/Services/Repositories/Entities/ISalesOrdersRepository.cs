/*
 * Read-only contract for sales orders: a composable query plus lookup by document entry.
 */
using BeasBusiness.Models.SalesOrder;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ISalesOrdersRepository
{
    IQueryable<SalesOrderDto> Get();
    Task<SalesOrderDto?> GetByKeyAsync(int docEntry);
}
