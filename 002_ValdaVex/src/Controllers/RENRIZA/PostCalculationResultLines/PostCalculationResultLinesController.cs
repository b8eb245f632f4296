/*
 * Serves post-calculation result lines as a queryable collection to callers holding the
 * post-calculation Read permission. The single GET wraps the repository's IQueryable in a 200
 * response without enumerating it, so rows are read only when the response is written.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.PostCalculation.PostCalculationResultLine;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PostCalculationResultLines
{
    [Route("api/renriza/PostCalculationResultLines")]
    [Tags("Post-calculations")]
    [RequirePermission("post-calculations", AccessLevel.Read)]
    public class PostCalculationResultLinesController : BaseODataController
    {
        private readonly IPostCalculationResultLinesRepository postCalculationResultLinesService;

        public PostCalculationResultLinesController(IPostCalculationResultLinesRepository postCalculationResultLinesService)
        {
            this.postCalculationResultLinesService = postCalculationResultLinesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PostCalculationResultLineDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PostCalculationResultLineDto>> Get()
        {
            // No paging or filtering is applied in this method; the client receives whatever the
            // returned query yields.
            return Ok(postCalculationResultLinesService.Get());
        }
    }
}
