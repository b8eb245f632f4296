/*
 * Publishes MRP detail rows as a read-only collection: the single GET returns the repository's
 * queryable unchanged, and access depends on Read permission for the MrpScenarios module rather
 * than on a module of its own.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.RENRIZA.MrpDetails
{
    /// <summary>
    /// OData collection of MRP detail rows.
    /// </summary>
    [Route("api/renriza/MrpDetails")]
    [Tags("MRP Results")]
    [RequirePermission(AppModules.MrpScenarios, AccessLevel.Read)]
    public class MrpDetailsController : BaseODataController
    {
        private readonly IMrpDetailsRepository mrpDetailsService;

        public MrpDetailsController(IMrpDetailsRepository mrpDetailsService)
        {
            this.mrpDetailsService = mrpDetailsService;
        }

        // GET /api/renriza/MrpDetails
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MrpDetailDto>), 200)]
        public ActionResult<IQueryable<MrpDetailDto>> Get()
        {
            // There is no keyed lookup or mutation here, so this action is the only way this
            // controller reaches these rows.
            return Ok(mrpDetailsService.Get());
        }
    }
}
