/*
 * Serves post-calculation results as a queryable collection to callers holding the
 * post-calculation Read permission. The single GET wraps the repository's IQueryable in a 200
 * response without enumerating it, so rows are read only when the response is written.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.PostCalculation.PostCalculationResult;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PostCalculationResults
{
    [Route("api/renriza/PostCalculationResults")]
    [Tags("Post-calculations")]
    [RequirePermission("post-calculations", AccessLevel.Read)]
    public class PostCalculationResultsController : BaseODataController
    {
        private readonly IPostCalculationResultsRepository postCalculationResultsService;

        public PostCalculationResultsController(IPostCalculationResultsRepository postCalculationResultsService)
        {
            this.postCalculationResultsService = postCalculationResultsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PostCalculationResultDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PostCalculationResultDto>> Get()
        {
            // No paging or filtering is applied in this method.
            return Ok(postCalculationResultsService.Get());
        }
    }
}
