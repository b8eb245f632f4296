/*
 * Serves precalculation structures as a queryable collection to callers holding the precalculation
 * Read permission. The single GET wraps the repository's IQueryable in a 200 response without
 * enumerating it, so rows are read only when the response is written.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Precalculations
{
    [Route("api/renriza/PrecalculationStructures")]
    [Tags("Precalculations")]
    [RequirePermission("precalculations", AccessLevel.Read)]
    public class PrecalculationStructuresController : BaseODataController
    {
        private readonly IPrecalculationStructuresRepository precalculationStructuresService;

        public PrecalculationStructuresController(IPrecalculationStructuresRepository precalculationStructuresService)
        {
            this.precalculationStructuresService = precalculationStructuresService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PrecalculationStructureDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PrecalculationStructureDto>> Get()
        {
            // No paging or filtering is applied in this method.
            return Ok(precalculationStructuresService.Get());
        }
    }
}
