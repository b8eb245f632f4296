/*
 * Lists MRP results through a single read-only GET, guarded by the same MrpScenarios Read
 * permission as the other controllers tagged MRP Results.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.RENRIZA.MrpResults
{
    /// <summary>
    /// OData collection of MRP results.
    /// </summary>
    [Route("api/renriza/MrpResults")]
    [Tags("MRP Results")]
    [RequirePermission(AppModules.MrpScenarios, AccessLevel.Read)]
    public class MrpResultsController : BaseODataController
    {
        private readonly IMrpResultsRepository mrpResultsService;

        public MrpResultsController(IMrpResultsRepository mrpResultsService)
        {
            this.mrpResultsService = mrpResultsService;
        }

        // GET /api/renriza/MrpResults
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MrpResultDto>), 200)]
        public ActionResult<IQueryable<MrpResultDto>> Get()
        {
            // The repository's queryable is wrapped in Ok as is; nothing is filtered or
            // materialized in this method.
            return Ok(mrpResultsService.Get());
        }
    }
}
