/*
 * Declares per-item inventory read queries, each keyed by an item code and cancellable. They
 * return a history summary, stock detail lists for bins, batches, serials and reservations, grid
 * results for warehouse stock and linked documents, and MRP details for a chosen MRP ID.
 */
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views;

public interface IInventoryHistoryRepository
{
	Task<InventoryHistoryDto> LoadInventoryHistory(string itemCode, CancellationToken cancellationToken);
	/// <summary>
	/// The warehouse code is nullable here and for batches and serial numbers, while the
	/// reservations lookup requires one.
	/// </summary>
	Task<List<BinLocationStockDto>> LoadBinLocations(string itemCode, string? warehouseCode, CancellationToken cancellationToken);
	Task<List<BatchStockDto>> LoadBatchNumbers(string itemCode, string? warehouseCode, CancellationToken cancellationToken);
	Task<List<SerialNumberStockDto>> LoadSerialNumbers(string itemCode, string? warehouseCode, CancellationToken cancellationToken);
	Task<List<ReservationSummaryDto>> LoadWarehouseReservations(string itemCode, string warehouseCode, CancellationToken cancellationToken);
	/// <summary>
	/// Grid variants take a GridQuery and wrap their rows in BeasResults instead of returning a
	/// plain list.
	/// </summary>
	Task<BeasResults<WarehouseStockDto>> LoadWarehouseStockPaged(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
	Task<BeasResults<ProductionOrderSummaryDto>> LoadProductionOrders(
		string itemCode,
		GridQuery gridQuery,
		CancellationToken cancellationToken);
	Task<BeasResults<SalesOrderSummaryDto>> LoadSalesOrders(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
	Task<BeasResults<PurchaseOrderSummaryDto>> LoadPurchaseOrders(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
	Task<BeasResults<TransferRequestSummaryDto>> LoadTransferRequests(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
	/// <summary>
	/// Needs an mrpId; the MRP list and default-MRP calls below are the lookups that yield such
	/// IDs.
	/// </summary>
	Task<BeasResults<MrpDetailDto>> LoadMrpDetailsPaged(string itemCode, int mrpId, GridQuery gridQuery, CancellationToken cancellationToken);
	/// <summary>Distinct BEAS MRPs from <c>BeasMRPCalculationResults</c>, ordered by MRPId DESC.</summary>
	Task<List<MrpPlanDto>> LoadMrpPlans(CancellationToken cancellationToken);
	/// <summary>Highest MRPId with QueryState=4 (OK). Null when no completed MRP exists.</summary>
	Task<int?> LoadDefaultMrpId(CancellationToken cancellationToken);
}
