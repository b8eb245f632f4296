/*
 * Serves post-calculation runs as a queryable collection to callers holding the post-calculation
 * Read permission. The single GET wraps the repository's IQueryable in a 200 response without
 * enumerating it, so rows are read only when the response is written.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.PostCalculation.PostCalculationRun;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PostCalculationRuns
{
    [Route("api/renriza/PostCalculationRuns")]
    [Tags("Post-calculations")]
    [RequirePermission("post-calculations", AccessLevel.Read)]
    public class PostCalculationRunsController : BaseODataController
    {
        private readonly IPostCalculationRunsRepository postCalculationRunsService;

        public PostCalculationRunsController(IPostCalculationRunsRepository postCalculationRunsService)
        {
            this.postCalculationRunsService = postCalculationRunsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PostCalculationRunDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PostCalculationRunDto>> Get()
        {
            // No paging or filtering is applied in this method.
            return Ok(postCalculationRunsService.Get());
        }
    }
}
