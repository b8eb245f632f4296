/*
 * Loads one page of the sales-order-to-production-order grid. It uses a dedicated grid query type
 * and returns BeasResults.
 */
using BeasBusiness.Models.SalesOrdersToProductionOrders;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views;

public interface ISalesOrdersToProductionOrdersRepository
{
    Task<BeasResults<SalesOrdersToProductionOrdersDto>> LoadGridAsync(
        SalesOrdersToProductionOrdersGridQuery query,
        CancellationToken ct);
}
