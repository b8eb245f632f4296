/*
 * Serves lookup and posting endpoints for goods issues, goods receipts, receipts against purchase
 * orders and stock transfers. Each action makes a single pass-through call to the injected
 * inventory transactions repository and returns the awaited result as JSON. No permission is set
 * on the class, so each action declares its own. Lookups accept read-only access to any of several
 * document permissions. Each posting action requires read-write access to its one matching
 * permission. All posting actions except the goods-issue ones also resolve the acting user from
 * the "UserCode" claim and pass it along. The request's cancellation token flows into every
 * repository call.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.InventoryTransactions
{
    /// <summary>
    /// Every endpoint writes its result through JsonResult with RenrizaJsonOptions.PascalCase, so
    /// responses use that serializer setup, not the app's default one.
    /// </summary>
    [Route("api/renriza/InventoryTransactions")]
    [Tags("Inventory Transactions")]
    public class InventoryTransactionsController : BaseODataController
    {
        /// <summary>
        /// The only dependency; the actions add no logic around it beyond reading the user claim.
        /// </summary>
        private readonly IInventoryTransactionsRepository inventoryTransactionsService;

        public InventoryTransactionsController(IInventoryTransactionsRepository inventoryTransactionsService)
        {
            this.inventoryTransactionsService = inventoryTransactionsService;
        }

        [HttpGet("ItemDefaults/{itemCode}")]
        [RequirePermissionAny(AccessLevel.ReadOnly, "goods-issue", "goods-receipt", "stock-transfer", "goods-receipt-po")]
        [ProducesResponseType(typeof(InventoryTransactionItemDefaultsDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InventoryTransactionItemDefaultsDto>> GetItemDefaults(
            [FromRoute] string itemCode,
            [FromQuery] bool takesOut = false,
            CancellationToken cancellationToken = default)
        {
            // takesOut is false when the query string omits it. It is passed last, after the
            // cancellation token, so ItemDefaults/A100?takesOut=true forwards true.
            return new JsonResult(await inventoryTransactionsService.GetItemDefaultsAsync(itemCode, cancellationToken, takesOut), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// The anchored regex admits only GoodsIssue, GoodsReceipt or StockTransfer as the whole
        /// segment, so GoodsReceiptPO matches no route. ASP.NET Core evaluates route regex
        /// constraints case-insensitively, so "goodsissue" also matches and reaches the repository
        /// with its original casing. The goods-receipt-po permission is not accepted here.
        /// </summary>
        [HttpGet("UserFields/{document:regex(^(GoodsIssue|GoodsReceipt|StockTransfer)$)}")]
        [RequirePermissionAny(AccessLevel.ReadOnly, "goods-issue", "goods-receipt", "stock-transfer")]
        [ProducesResponseType(typeof(List<InventoryTransactionUserFieldDto>), 200)]
        public async Task<ActionResult<List<InventoryTransactionUserFieldDto>>> GetUserFields(
            [FromRoute] string document,
            CancellationToken cancellationToken = default)
        {
            return new JsonResult(await inventoryTransactionsService.GetUserFieldsAsync(document, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("WarehouseDefaults/{warehouseCode}")]
        [RequirePermissionAny(AccessLevel.ReadOnly, "goods-issue", "goods-receipt", "stock-transfer", "goods-receipt-po")]
        [ProducesResponseType(typeof(InventoryTransactionWarehouseDefaultsDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InventoryTransactionWarehouseDefaultsDto>> GetWarehouseDefaults(
            [FromRoute] string warehouseCode,
            CancellationToken cancellationToken = default)
        {
            // The warehouse code comes straight from the route segment and is forwarded unchanged.
            return new JsonResult(await inventoryTransactionsService.GetWarehouseDefaultsAsync(warehouseCode, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Unlike the other lookups, itemCode and batchNumber come from the query string rather
        /// than the route. receiptDate and receipt are optional, and receipt is a complex type the
        /// model binder fills from query keys.
        /// </summary>
        [HttpGet("BatchDetails")]
        [RequirePermissionAny(AccessLevel.ReadOnly, "goods-issue", "goods-receipt", "stock-transfer", "goods-receipt-po")]
        [ProducesResponseType(typeof(InventoryTransactionBatchDetailsDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InventoryTransactionBatchDetailsDto>> GetBatchDetails(
            [FromQuery] string itemCode,
            [FromQuery] string batchNumber,
            [FromQuery] DateTime? receiptDate = null,
            [FromQuery] InventoryTransactionNewBatchContextDto? receipt = null,
            CancellationToken cancellationToken = default)
        {
            return new JsonResult(await inventoryTransactionsService.GetBatchDetailsAsync(itemCode, batchNumber, receiptDate, receipt, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Unlike the other lookups, this one accepts only goods-receipt-po read access. Because
        /// docNum and lineNumber are plain ints, an absent value binds as 0 and is still passed on.
        /// </summary>
        [HttpGet("PurchaseOrderLine")]
        [RequirePermission("goods-receipt-po", AccessLevel.ReadOnly)]
        [ProducesResponseType(typeof(PurchaseOrderLineInfoDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<PurchaseOrderLineInfoDto>> GetPurchaseOrderLine(
            [FromQuery] int docNum,
            [FromQuery] int lineNumber,
            CancellationToken cancellationToken = default)
        {
            return new JsonResult(await inventoryTransactionsService.GetPurchaseOrderLineAsync(docNum, lineNumber, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("GoodsReceiptsPO")]
        [RequirePermission("goods-receipt-po", AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(InventoryTransactionResultDto), 200)]
        public async Task<ActionResult<InventoryTransactionResultDto>> CreateGoodsReceiptPO(
            [FromBody] GoodsReceiptPORequestDto request,
            CancellationToken cancellationToken = default)
        {
            // Takes the user code from the caller's "UserCode" claim. If there is no authenticated
            // principal or no such claim, the literal "System" is used, so the posting is
            // attributed to that name.
            var user = User.FindFirst("UserCode")?.Value ?? "System";
            return new JsonResult(await inventoryTransactionsService.CreateGoodsReceiptPOAsync(request, user, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("GoodsIssues")]
        [RequirePermission("goods-issue", AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(InventoryTransactionResultDto), 200)]
        public async Task<ActionResult<InventoryTransactionResultDto>> CreateGoodsIssue(
            [FromBody] GoodsIssueRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // No user is read or passed here; the repository receives only the request and the
            // token.
            return new JsonResult(await inventoryTransactionsService.CreateGoodsIssueAsync(request, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("MultipleGoodsIssues")]
        [RequirePermission("goods-issue", AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(InventoryTransactionResultDto), 200)]
        public async Task<ActionResult<InventoryTransactionResultDto>> CreateMultipleGoodsIssue(
            [FromBody] MultipleGoodsIssueRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // Takes a batch request type, yet the declared response is still one
            // InventoryTransactionResultDto, the same shape as a single goods issue. Like the
            // single variant, it passes no user.
            return new JsonResult(await inventoryTransactionsService.CreateMultipleGoodsIssueAsync(request, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("GoodsReceipts")]
        [RequirePermission("goods-receipt", AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(InventoryTransactionResultDto), 200)]
        public async Task<ActionResult<InventoryTransactionResultDto>> CreateGoodsReceipt(
            [FromBody] GoodsReceiptRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // Same claim lookup and "System" fallback as the purchase-order receipt; the user goes
            // between the request and the token.
            var user = User.FindFirst("UserCode")?.Value ?? "System";
            return new JsonResult(await inventoryTransactionsService.CreateGoodsReceiptAsync(request, user, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("MultipleGoodsReceipts")]
        [RequirePermission("goods-receipt", AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(InventoryTransactionResultDto), 200)]
        public async Task<ActionResult<InventoryTransactionResultDto>> CreateMultipleGoodsReceipt(
            [FromBody] MultipleGoodsReceiptRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // The batch receipt resolves the user the same way, so every document in the request
            // is posted under one name.
            var user = User.FindFirst("UserCode")?.Value ?? "System";
            return new JsonResult(await inventoryTransactionsService.CreateMultipleGoodsReceiptAsync(request, user, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("StockTransfers")]
        [RequirePermission("stock-transfer", AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(InventoryTransactionResultDto), 200)]
        public async Task<ActionResult<InventoryTransactionResultDto>> CreateStockTransfer(
            [FromBody] StockTransferRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // Stock transfers also need the user and use the same "UserCode" claim lookup with the
            // "System" fallback.
            var user = User.FindFirst("UserCode")?.Value ?? "System";
            return new JsonResult(await inventoryTransactionsService.CreateStockTransferAsync(request, user, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("MultipleStockTransfers")]
        [RequirePermission("stock-transfer", AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(InventoryTransactionResultDto), 200)]
        public async Task<ActionResult<InventoryTransactionResultDto>> CreateMultipleStockTransfer(
            [FromBody] MultipleStockTransferRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // The last batch variant follows the same pattern: user claim, repository call,
            // PascalCase JSON result.
            var user = User.FindFirst("UserCode")?.Value ?? "System";
            return new JsonResult(await inventoryTransactionsService.CreateMultipleStockTransferAsync(request, user, cancellationToken), RenrizaJsonOptions.PascalCase);
        }
    }
}
