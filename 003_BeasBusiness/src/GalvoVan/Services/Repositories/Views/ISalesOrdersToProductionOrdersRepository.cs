using GalvoVan.Models.SalesOrdersToProductionOrders;
using GalvoVan.Others.Shared;

namespace GalvoVan.Services.Repositories.Views;

/// <summary>
/// Grid that maps sales orders to the production orders created from them.
/// </summary>
public interface ISalesOrdersToProductionOrdersRepository
{
	/// <summary>
	/// Paged results built from a dedicated grid query type.
	/// </summary>
	Task<BriletroResults<SalesOrdersToProductionOrdersDto>> LoadGridAsync(
		SalesOrdersToProductionOrdersGridQuery query,
		CancellationToken ct);
}
