/*
 * Serves MRP orders as a read-only collection behind Read permission on the MrpScenarios module;
 * its one action passes the repository's queryable straight into a 200 response.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.RENRIZA.MrpOrders
{
    /// <summary>
    /// OData collection of MRP orders.
    /// </summary>
    [Route("api/renriza/MrpOrders")]
    [Tags("MRP Results")]
    [RequirePermission(AppModules.MrpScenarios, AccessLevel.Read)]
    public class MrpOrdersController : BaseODataController
    {
        private readonly IMrpOrdersRepository mrpOrdersService;

        public MrpOrdersController(IMrpOrdersRepository mrpOrdersService)
        {
            this.mrpOrdersService = mrpOrdersService;
        }

        // GET /api/renriza/MrpOrders
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MrpOrderDto>), 200)]
        public ActionResult<IQueryable<MrpOrderDto>> Get()
        {
            // The queryable is returned un-enumerated, so the query runs while the response is
            // being serialized.
            return Ok(mrpOrdersService.Get());
        }
    }
}
