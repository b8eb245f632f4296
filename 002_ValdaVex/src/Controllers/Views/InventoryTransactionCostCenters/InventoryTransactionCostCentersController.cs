/*
 * Exposes a single GET route that returns the cost centers provided by the injected inventory
 * transactions repository. The class is guarded by a RequirePermissionAny check at View level
 * naming both goods-issue and goods-receipt. The controller holds no state of its own and does no
 * filtering or mapping; it only passes the repository's query through.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Controllers;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.InventoryTransactionCostCenters
{
    [Route("api/renriza/InventoryTransactionCostCenters")]
    [Tags("Inventory Transactions")]
    [RequirePermissionAny(AccessLevel.View, "goods-issue", "goods-receipt")]
    public class InventoryTransactionCostCentersController : BaseODataController
    {
        private readonly IInventoryTransactionsRepository inventoryTransactionsService;

        public InventoryTransactionCostCentersController(
            IInventoryTransactionsRepository inventoryTransactionsService
        )
        {
            this.inventoryTransactionsService = inventoryTransactionsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.CostCenter.CostCenterDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BeasBusiness.Models.CostCenter.CostCenterDto>> Get()
        {
            // The query is not materialized here: Ok wraps the returned sequence in a 200 result,
            // and it is enumerated only when the response is serialized.
            return Ok(inventoryTransactionsService.GetCostCenters());
        }
    }
}
