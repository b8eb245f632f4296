/*
 * Defines the inventory posting contract: lookups that prepare a transaction (item, warehouse and
 * batch defaults, user fields, projects, cost centers, open purchase order lines) and writes that
 * create goods receipts against purchase orders, goods issues, goods receipts, stock transfers and
 * work-order material movements. Issues, receipts and transfers each come in a single and a
 * multiple variant. Every async member accepts an optional cancellation token, and every write
 * returns the same InventoryTransactionResultDto type.
 */
using BeasBusiness.Models.InventoryTransaction;

using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.CostCenter;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IInventoryTransactionsRepository
    {
        // Lookups (read-only)
        Task<InventoryTransactionItemDefaultsDto> GetItemDefaultsAsync(string itemCode, CancellationToken ct = default, bool takesOut = false);
        Task<global::System.Collections.Generic.List<InventoryTransactionUserFieldDto>> GetUserFieldsAsync(string document, CancellationToken ct = default);
        Task<InventoryTransactionWarehouseDefaultsDto> GetWarehouseDefaultsAsync(string warehouseCode, CancellationToken ct = default);
        /// <summary>
        /// Both receiptDate and the new-batch context default to null, so a caller that only needs
        /// details for an item and batch number can pass just those two values.
        /// </summary>
        Task<InventoryTransactionBatchDetailsDto> GetBatchDetailsAsync(string itemCode, string batchNumber, global::System.DateTime? receiptDate = null, InventoryTransactionNewBatchContextDto receipt = null, CancellationToken ct = default);
        IQueryable<InventoryTransactionProjectDto> GetProjects();
        IQueryable<CostCenterDto> GetCostCenters();
        IQueryable<OpenPurchaseOrderLineDto> GetOpenPurchaseOrderLines();
        /// <summary>
        /// Addresses one purchase order line by the pair docNum and lineNumber, the same pair that
        /// distinguishes lines in the open purchase order query.
        /// </summary>
        Task<PurchaseOrderLineInfoDto> GetPurchaseOrderLineAsync(int docNum, int lineNumber, CancellationToken ct = default);

        // Write operations
        Task<InventoryTransactionResultDto> CreateGoodsReceiptPOAsync(GoodsReceiptPORequestDto request, string currentUser, CancellationToken ct = default);
        /// <summary>
        /// Takes no current-user argument; the same holds for the multiple goods issue and both
        /// work-order operations, whereas every receipt and transfer call requires one.
        /// </summary>
        Task<InventoryTransactionResultDto> CreateGoodsIssueAsync(GoodsIssueRequestDto request, CancellationToken ct = default);
        /// <summary>
        /// Multiple variants take their own request DTO type rather than a collection of single
        /// requests, and return one result for the whole request.
        /// </summary>
        Task<InventoryTransactionResultDto> CreateMultipleGoodsIssueAsync(MultipleGoodsIssueRequestDto request, CancellationToken ct = default);
        Task<InventoryTransactionResultDto> CreateGoodsReceiptAsync(GoodsReceiptRequestDto request, string currentUser, CancellationToken ct = default);
        Task<InventoryTransactionResultDto> CreateMultipleGoodsReceiptAsync(MultipleGoodsReceiptRequestDto request, string currentUser, CancellationToken ct = default);
        Task<InventoryTransactionResultDto> CreateStockTransferAsync(StockTransferRequestDto request, string currentUser, CancellationToken ct = default);
        Task<InventoryTransactionResultDto> CreateMultipleStockTransferAsync(MultipleStockTransferRequestDto request, string currentUser, CancellationToken ct = default);
        Task<InventoryTransactionResultDto> CreateWorkOrderMaterialGoodsIssueAsync(WorkOrderMaterialGoodsIssueRequestDto request, CancellationToken ct = default);
        Task<InventoryTransactionResultDto> CreateWorkOrderAllocationTransferAsync(WorkOrderAllocationTransferRequestDto request, CancellationToken ct = default);
    }
}
