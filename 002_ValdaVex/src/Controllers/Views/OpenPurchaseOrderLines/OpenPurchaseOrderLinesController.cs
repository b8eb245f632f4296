/*
 * Serves open purchase order lines through one GET that returns the repository's queryable
 * unchanged, guarded by read access to goods-receipt-po. The call is synchronous and applies no
 * filtering of its own.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.OpenPurchaseOrderLines
{
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;

    /// <summary>
    /// Open Purchase Order lines.
    /// </summary>
    [Route("api/renriza/OpenPurchaseOrderLines")]
    [Tags("Inventory Transactions")]
    [ValdaVex.Infrastructure.Authorization.RequirePermission("goods-receipt-po", BeasBusiness.Models.Permission.AccessLevel.R)]
    public class OpenPurchaseOrderLinesController : BaseODataController
    {
        private readonly IInventoryTransactionsRepository inventoryTransactionsService;

        public OpenPurchaseOrderLinesController(IInventoryTransactionsRepository inventoryTransactionsService)
        {
            this.inventoryTransactionsService = inventoryTransactionsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.InventoryTransaction.OpenPurchaseOrderLineDto>), 200)]
        public ActionResult<IQueryable<BeasBusiness.Models.InventoryTransaction.OpenPurchaseOrderLineDto>> Get()
        {
            // The IQueryable is handed over without being materialized here, so it is enumerated
            // later, when the result is serialized into the response.
            return Ok(inventoryTransactionsService.GetOpenPurchaseOrderLines());
        }
    }
}
