using BeasBusiness.Models.Views.WoReservationStock;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Read-side of WoReservationStocks() — master indexed target sources. Read-only
/// by design (the optimizer + WorkOrdersMaterial cascade are the only writers).
/// </summary>
public partial interface IWoReservationStocksRepository
{
	/// <summary>
	/// The work-order, position and BOM-line IDs are required here, unlike in demands; item,
	/// version and warehouse are optional filters.
	/// </summary>
	IQueryable<WoReservationStockDto> Get(
	    string? itemCode,
	    string? version,
	    int workOrderId,
	    int positionId,
	    int bomLineId,
	    string? warehouseCode);
}
