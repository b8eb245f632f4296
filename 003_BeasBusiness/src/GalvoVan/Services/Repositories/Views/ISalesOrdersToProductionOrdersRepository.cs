/*
 * Declares one cancellable grid load of sales-order-to-production-order rows, driven by its own
 * query type and returned as BeasResults.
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
