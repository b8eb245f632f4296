/*
 * Returns the activities of one QC order as a JSON list. The docEntry query value goes to the
 * activities repository, the resulting query is run to a list, and the list is written with the
 * RenrizaJsonOptions.PascalCase settings. Access needs Read level on the qc-orders permission.
 */
namespace ValdaVex.Controllers.RENRIZA.QcOrders
{
    using ValdaVex.Others.Authorization;
    using ValdaVex.Others.Shared;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using System.Threading.Tasks;

    /// <summary>
    /// Command-style GETs over QC order activities, PascalCase.
    /// <c>GET /api/renriza/QcOrders/activities?docEntry=…</c>
    /// </summary>
    [ApiController]
    [Route("api/renriza/QcOrders")]
    [Tags("QC Orders")]
    [RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class QcOrderActivitiesController : ControllerBase
    {
        private readonly IQcOrderActivitiesRepository qcOrderActivitiesService;

        public QcOrderActivitiesController(IQcOrderActivitiesRepository qcOrderActivitiesService)
        {
            this.qcOrderActivitiesService = qcOrderActivitiesService;
        }

        [HttpGet("activities")]
        [ProducesResponseType(typeof(System.Collections.Generic.List<BeasBusiness.Models.QcOrder.QcOrderActivity.QcOrderActivityDto>), 200)]
        public async Task<ActionResult> Get([FromQuery] int docEntry)
        {
            // ToListAsync runs the query before the response is built. A missing docEntry binds as
            // 0 and is queried as it is.
            var items = await this.qcOrderActivitiesService
                .Get(docEntry)
                .ToListAsync();
            return new JsonResult(items, RenrizaJsonOptions.PascalCase);
        }
    }
}
