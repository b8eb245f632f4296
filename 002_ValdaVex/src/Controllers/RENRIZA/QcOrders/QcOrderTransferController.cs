/*
 * Groups the actions that move a QC order's stock, each addressed by the order's numeric docEntry
 * under api/renriza/QcOrders. Each action passes its query and body values straight to the
 * injected transfer repository. It wraps whatever comes back in a JsonResult with the PascalCase
 * options. The controller adds no validation or not-found handling of its own, so the declared
 * error responses are not produced by branches here.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders
{
    [ApiController]
    [Route("api/renriza/QcOrders")]
    [Tags("QC Orders")]
    [RequirePermission("qc-orders", AccessLevel.Use)]
    public class QcOrderTransferController : ControllerBase
    {
        /// <summary>
        /// The same repository interface is also injected into QcOrdersController, which uses it
        /// for the read-only transfer lines, transfer info and existing-documents queries.
        /// </summary>
        private readonly IQcOrderTransferRepository qcOrderTransferService;

        public QcOrderTransferController(IQcOrderTransferRepository qcOrderTransferService)
        {
            this.qcOrderTransferService = qcOrderTransferService;
        }

        [HttpPost("transfer")]
        [ProducesResponseType(typeof(QcOrderTransferResultDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Transfer(
            [FromQuery] int docEntry,
            [FromBody] QcOrderTransferRequestDto request)
        {
            // The docEntry comes from the query string and the request from the body. With
            // ApiController, a body that fails model validation is answered with 400 before this
            // line runs.
            var result = await qcOrderTransferService.TransferAsync(docEntry, request);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("transfer-document")]
        [ProducesResponseType(typeof(QcOrderTransferDocumentResultDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> TransferDocument(
            [FromQuery] int docEntry,
            [FromBody] QcOrderTransferDocumentRequestDto request)
        {
            var result = await qcOrderTransferService.TransferDocumentAsync(docEntry, request);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("transfer-book")]
        [ProducesResponseType(typeof(QcOrderTransferBookingDto), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> BookFinishedTransfer(
            [FromQuery] int docEntry)
        {
            // Takes no body, so only the docEntry selects the finished transfer to book.
            var result = await qcOrderTransferService.BookFinishedTransferAsync(docEntry);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("transfer/warehouse-proposal")]
        [ProducesResponseType(typeof(QcOrderWarehouseProposalDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetWarehouseProposal(
            [FromQuery] int docEntry,
            [FromQuery] bool rejected = false)
        {
            // rejected defaults to false when the query omits it, so the proposal for rejected
            // stock is only requested by sending rejected=true.
            var result = await qcOrderTransferService.GetWarehouseProposalAsync(docEntry, rejected);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
