/*
 * Exposes a single GET route that returns inventory transaction projects from the injected
 * inventory transactions repository, the same repository the cost center route uses. Access is
 * guarded by a RequirePermissionAny check at View level naming goods-issue and goods-receipt. No
 * filtering, paging or mapping happens in this class; the repository result goes straight into the
 * response.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Controllers;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.InventoryTransactionProjects
{
    [Route("api/renriza/InventoryTransactionProjects")]
    [Tags("Inventory Transactions")]
    [RequirePermissionAny(AccessLevel.View, "goods-issue", "goods-receipt")]
    public class InventoryTransactionProjectsController : BaseODataController
    {
        private readonly IInventoryTransactionsRepository inventoryTransactionsService;

        public InventoryTransactionProjectsController(
            IInventoryTransactionsRepository inventoryTransactionsService
        )
        {
            this.inventoryTransactionsService = inventoryTransactionsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.InventoryTransaction.InventoryTransactionProjectDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BeasBusiness.Models.InventoryTransaction.InventoryTransactionProjectDto>> Get()
        {
            // The sequence is passed to Ok without being materialized, so it is enumerated only
            // when the 200 response is serialized.
            return Ok(inventoryTransactionsService.GetProjects());
        }
    }
}
