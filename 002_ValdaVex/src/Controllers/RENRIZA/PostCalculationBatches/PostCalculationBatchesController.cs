/*
 * Starts a post-calculation batch run for one calculation header and returns the batch result as
 * PascalCase JSON. The whole controller requires the post-calculation Write permission. Because of
 * [ApiController], a request body that fails model validation is answered with 400 before the
 * action runs.
 */
using System.Security.Claims;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.PostCalculation.PostCalculationBatch;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;


namespace ValdaVex.Controllers.RENRIZA.PostCalculationBatches
{
    [ApiController]
    [Route("api/renriza/PostCalculationBatches")]
    [Tags("Post-calculations")]
    [RequirePermission("post-calculations", AccessLevel.Write)]
    public class PostCalculationBatchesController : ControllerBase
    {
        private readonly IPostCalculationBatchesRepository postCalculationBatchesService;

        public PostCalculationBatchesController(IPostCalculationBatchesRepository postCalculationBatchesService)
        {
            this.postCalculationBatchesService = postCalculationBatchesService;
        }

        [HttpPost]
        [ProducesResponseType(typeof(PostCalculationBatchDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<IActionResult> Calculate([FromBody] PostCalculationBatchRequestDto request, CancellationToken cancellationToken = default)
        {
            // This class derives from ControllerBase, so the user code is read directly from the
            // "UserCode" claim; if the claim is absent, "System" is passed instead.
            string user = User.FindFirst("UserCode")?.Value ?? "System";
            // Only CalcHeaderId from the request is used, and the request's cancellation token is
            // forwarded to the repository.
            PostCalculationBatchDto result = await postCalculationBatchesService.CalculateAsync(request.CalcHeaderId, user, cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
