/*
 * Declares the reads behind an item's inventory history. It covers an overall history, bin, batch,
 * serial and reservation lists for one warehouse, and paged grids of warehouse stock, orders and
 * transfer requests. It also covers MRP plan data. Most methods are keyed by item code, but
 * LoadMrpPlans and LoadDefaultMrpId are not.
 */
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views;

public interface IInventoryHistoryRepository
{
    Task<InventoryHistoryDto> LoadInventoryHistory(string itemCode, CancellationToken cancellationToken);
    /// <summary>
    /// These four methods take both item and warehouse codes and return plain lists, not paged
    /// results.
    /// </summary>
    Task<List<BinLocationStockDto>> LoadBinLocations(string itemCode, string warehouseCode, CancellationToken cancellationToken);
    Task<List<BatchStockDto>> LoadBatchNumbers(string itemCode, string warehouseCode, CancellationToken cancellationToken);
    Task<List<SerialNumberStockDto>> LoadSerialNumbers(string itemCode, string warehouseCode, CancellationToken cancellationToken);
    Task<List<ReservationSummaryDto>> LoadWarehouseReservations(string itemCode, string warehouseCode, CancellationToken cancellationToken);
    Task<BeasResults<WarehouseStockDto>> LoadWarehouseStockPaged(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
    Task<BeasResults<ProductionOrderSummaryDto>> LoadProductionOrders(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
    Task<BeasResults<SalesOrderSummaryDto>> LoadSalesOrders(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
    Task<BeasResults<PurchaseOrderSummaryDto>> LoadPurchaseOrders(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
    Task<BeasResults<TransferRequestSummaryDto>> LoadTransferRequests(string itemCode, GridQuery gridQuery, CancellationToken cancellationToken);
    /// <summary>
    /// The mrpId argument is an int, while LoadMrpPlans lists the plans and LoadDefaultMrpId
    /// returns an optional id.
    /// </summary>
    Task<BeasResults<MrpDetailDto>> LoadMrpDetailsPaged(string itemCode, int mrpId, GridQuery gridQuery, CancellationToken cancellationToken);
    Task<List<MrpPlanDto>> LoadMrpPlans(CancellationToken cancellationToken);
    /// <summary>
    /// The result is nullable, so check it before using it as the int mrpId.
    /// </summary>
    Task<int?> LoadDefaultMrpId(CancellationToken cancellationToken);
}
