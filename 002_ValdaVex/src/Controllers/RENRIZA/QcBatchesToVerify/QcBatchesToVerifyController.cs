using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcBatchToVerify;
using BeasBusiness.Models.QcExpiringBatch;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using ValdaVex.Infrastructure.Serialization;

namespace ValdaVex.Controllers.RENRIZA.QcBatchesToVerify
{
    /// <summary>
    /// Read-only OData-style endpoint that lists batches pending QC verification.
    /// </summary>
    [Route("api/renriza/QcBatchesToVerify")]
    [Tags("QC Batches to Verify")]
    [RequirePermission("qc-batches-to-verify", AccessLevel.Read)]
    public class QcBatchesToVerifyController : BaseODataController
    {
        private readonly IQcBatchesToVerifyRepository qcBatchesToVerifyService;

        /// <inheritdoc />
        public QcBatchesToVerifyController(IQcBatchesToVerifyRepository qcBatchesToVerifyService)
        {
            this.qcBatchesToVerifyService = qcBatchesToVerifyService;
        }

        /// <summary>
        /// Returns all batches pending QC verification.
        /// </summary>
        /// <returns>An IQueryable of QcBatchToVerifyDto.</returns>
        /// <response code="200">Returns the list of batches to verify.</response>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<QcBatchToVerifyDto>), 200)]
        public ActionResult<IQueryable<QcBatchToVerifyDto>> Get()
        {
            // This controller only lists. The query is returned unexecuted, so the rows are only
            // read when the response is written.
            return Ok(qcBatchesToVerifyService.Get());
        }
    }

    /// <summary>
    /// Action-style endpoint that triggers the blockage of batches whose validity period
    /// expires within the next N days.
    /// </summary>
    [ApiController]
    [Route("api/renriza/QcBatchesToVerify")]
    [Tags("QC Batches to Verify")]
    [RequirePermission("qc-orders", AccessLevel.Write)]
    public class QcExpiringBatchesController : ControllerBase
    {
        /// <summary>
        /// This class shares the route prefix and tag with the listing controller but requires
        /// write access to qc-orders. Blocking is a write action, while listing only needs read
        /// access to qc-batches-to-verify.
        /// </summary>
        private readonly IQcExpiringBatchesRepository qcExpiringBatchesService;

        /// <inheritdoc />
        public QcExpiringBatchesController(IQcExpiringBatchesRepository qcExpiringBatchesService)
        {
            this.qcExpiringBatchesService = qcExpiringBatchesService;
        }

        /// <summary>
        /// Creates new blockages for batches whose validity period ends within the
        /// next N days.
        /// </summary>
        /// <param name="request">Body with the Days window.</param>
        /// <returns>The blockage result.</returns>
        /// <response code="200">Operation result.</response>
        /// <response code="400">Invalid days value.</response>
        [HttpPost("block-expiring")]
        [ProducesResponseType(typeof(QcExpiringBatchBlockResultDto), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> BlockExpiring([FromBody] QcExpiringBatchBlockRequestDto request)
        {
            // ApiController rejects a missing or invalid body with 400 before this line runs, so
            // request is not null here. Checking the range of Days is left to BlockAsync.
            var result = await qcExpiringBatchesService.BlockAsync(request.Days);

            // The result is written through JsonResult with the PascalCase options, so the
            // property casing comes from RenrizaJsonOptions rather than the default serializer
            // settings.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
