/*
 * Exposes three POST actions that change the status of one QC order, routed under
 * api/renriza/QcOrders/by-key. The order is identified by the composite key of charge id, document
 * number and optional node id. Each action forwards that key to the injected status repository and
 * serialises the returned value with the PascalCase options. Release and close also pass the
 * caller's user code, while marking as printed does not.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders
{
    [Route("api/renriza/QcOrders/by-key")]
    [Tags("QC Orders")]
    [ApiController]
    [RequirePermission("qc-orders", AccessLevel.Use)]
    public class QcOrderStatusController : ControllerBase
    {
        /// <summary>
        /// This is the only dependency: every action delegates to it, and the controller keeps no
        /// other state.
        /// </summary>
        private readonly IQcOrderStatusRepository qcOrderStatusService;

        public QcOrderStatusController(IQcOrderStatusRepository qcOrderStatusService)
        {
            this.qcOrderStatusService = qcOrderStatusService;
        }

        [HttpPost("order-release")]
        [ProducesResponseType(typeof(BeasBusiness.Models.QcOrder.QcOrderDto), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> ReleaseOrder(
            [FromQuery] string chargeId,
            [FromQuery] int documentNumber,
            [FromQuery] string? nodeId)
        {
            // Reads the UserCode claim of the current principal, and records the literal "System"
            // as the acting user when that claim is absent.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // A missing node id is sent as an empty string, so an order stored without a node is
            // matched by the same key. The result is serialised unchanged, with no null check in
            // this action.
            var result = await qcOrderStatusService.ReleaseAsync(chargeId, documentNumber, nodeId ?? string.Empty, userCode);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("order-close")]
        [ProducesResponseType(typeof(BeasBusiness.Models.QcOrder.QcOrderDto), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> CloseOrder(
            [FromQuery] string chargeId,
            [FromQuery] int documentNumber,
            [FromQuery] string? nodeId)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await qcOrderStatusService.CloseAsync(chargeId, documentNumber, nodeId ?? string.Empty, userCode);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("printed")]
        [ProducesResponseType(typeof(BeasBusiness.Models.QcOrder.QcOrderDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> MarkPrinted(
            [FromQuery] string chargeId,
            [FromQuery] int documentNumber,
            [FromQuery] string? nodeId)
        {
            // Unlike release and close, no user code is passed on for this status change.
            var result = await qcOrderStatusService.MarkPrintedAsync(chargeId, documentNumber, nodeId ?? string.Empty);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
