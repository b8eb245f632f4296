/*
 * Releases one QC sample, identified by charge id, document number and node id taken from the
 * query string, and returns the repository's result as PascalCase JSON. The acting user is read
 * from the caller's claims and passed to the repository. The endpoint needs Write level on
 * qc-orders.
 */
namespace ValdaVex.Controllers.RENRIZA.QcSamples
{
    using ValdaVex.Others.Authorization;
    using ValdaVex.Others.Shared;
    using BeasBusiness.Models.QcSample;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using System.Threading.Tasks;

    /// <summary>
    /// Command-style endpoint over QC samples (PascalCase).
    /// <c>POST /api/renriza/QcSamples/by-key/release?chargeId=…&amp;documentNumber=…&amp;nodeId=…</c>
    /// </summary>
    [ApiController]
    [Route("api/renriza/QcSamples/by-key")]
    [Tags("QC Samples")]
    [RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Write)]
    public class QcSampleReleaseController : ControllerBase
    {
        private readonly IQcSamplesRepository qcSamplesService;

        public QcSampleReleaseController(IQcSamplesRepository qcSamplesService)
        {
            this.qcSamplesService = qcSamplesService;
        }

        [HttpPost("release")]
        [ProducesResponseType(typeof(QcSampleDto), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Release(
            [FromQuery] string chargeId,
            [FromQuery] int documentNumber,
            [FromQuery] string nodeId)
        {
            // Unlike the CRUD controllers, which call GetCurrentUser, this reads the first
            // UserCode claim directly. A caller without that claim is recorded as "System".
            var user = this.User.FindFirst("UserCode")?.Value ?? "System";
            var entity = await this.qcSamplesService.ReleaseAsync(chargeId, documentNumber, nodeId, user);
            // JsonResult writes whatever ReleaseAsync returned, with no null check in this action.
            return new JsonResult(entity, RenrizaJsonOptions.PascalCase);
        }
    }
}
