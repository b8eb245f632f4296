/*
 * Serves reads and edits of QC orders, plus the lookups a client needs around them, under
 * api/renriza/QcOrders. An order can be addressed either by the composite key of charge id,
 * document number and node id, or by its numeric docEntry. The docEntry write actions first
 * resolve the composite key with FindKeyAsync and then call the same update and delete methods as
 * the by-key actions. Transfer queries, quality evolution and manual-creation helpers are
 * delegated to their own repositories. Single results go out through JsonResult with PascalCase
 * options, while the collection query returns an IQueryable through Ok.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Models.QcOrder.QcOrderQualityEvolution;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcOrders
{
    /// <summary>
    /// The class-level permission asks only for Read access. Each action that changes data carries
    /// its own Use requirement in addition.
    /// </summary>
    [Route("api/renriza/QcOrders")]
    [Tags("QC Orders")]
    [RequirePermission("qc-orders", AccessLevel.Read)]
    public class QcOrdersController : BaseODataController
    {
        /// <summary>
        /// Handles lookup, update, delete and docEntry-to-key resolution for the orders themselves.
        /// </summary>
        private readonly IQcOrdersRepository qcOrdersService;
        private readonly IQcOrderTransferRepository qcOrderTransferService;
        private readonly IQcOrderCreationRepository qcOrderCreationService;
        private readonly IQcOrderQualityEvolutionRepository qualityEvolutionService;

        public QcOrdersController(
            IQcOrdersRepository qcOrdersService,
            IQcOrderTransferRepository qcOrderTransferService,
            IQcOrderCreationRepository qcOrderCreationService,
            IQcOrderQualityEvolutionRepository qualityEvolutionService)
        {
            this.qcOrdersService = qcOrdersService;
            this.qcOrderTransferService = qcOrderTransferService;
            this.qcOrderCreationService = qcOrderCreationService;
            this.qualityEvolutionService = qualityEvolutionService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<QcOrderDto>), 200)]
        public ActionResult<IQueryable<QcOrderDto>> Get()
        {
            // Hands the repository's IQueryable to Ok, so it is written by the configured output
            // formatter rather than the PascalCase JsonResult used by every other action in this
            // controller.
            return Ok(qcOrdersService.Get());
        }

        [HttpGet("by-key")]
        [ProducesResponseType(typeof(QcOrderDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcOrderDto>> GetByKey(
            [FromQuery] string chargeId,
            [FromQuery] int documentNumber,
            [FromQuery] string? nodeId)
        {
            // A null node id becomes an empty string before the lookup, and that same value is
            // reported in the not-found response.
            var effectiveNodeId = nodeId ?? string.Empty;
            var item = await qcOrdersService.GetByKeyAsync(chargeId, documentNumber, effectiveNodeId);
            // A null item is the only miss handled here. RENRIZANotFound receives the entity name
            // and each part of the key.
            if (item == null)
                return RENRIZANotFound("QC_ORDER", chargeId, documentNumber, effectiveNodeId);

            // Serialised with PascalCase options rather than the default formatter so property
            // names match the RENRIZA clients.
            return new JsonResult(item, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("by-doc-entry")]
        [ProducesResponseType(typeof(QcOrderDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcOrderDto>> GetByDocEntry([FromQuery] int docEntry)
        {
            var item = await qcOrdersService.GetByDocEntryAsync(docEntry);
            // Same miss handling as GetByKey, with docEntry as the only key part.
            if (item == null)
                return RENRIZANotFound("QC_ORDER", docEntry);

            return new JsonResult(item, RenrizaJsonOptions.PascalCase);
        }

        [HttpPut("by-key")]
        [RequirePermission("qc-orders", AccessLevel.Use)]
        [ProducesResponseType(typeof(QcOrderDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> UpdateByKey(
            [FromQuery] string chargeId,
            [FromQuery] int documentNumber,
            [FromQuery] string? nodeId,
            [FromBody] QcOrderDto dto)
        {
            var effectiveNodeId = nodeId ?? string.Empty;
            // There is no null check around the update, so whatever UpdateAsync returns is
            // serialised as is. The acting user comes from GetCurrentUser rather than from the
            // UserCode claim used by the status actions.
            var updated = await qcOrdersService.UpdateAsync(chargeId, documentNumber, effectiveNodeId, dto, GetCurrentUser());
            return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("by-key")]
        [RequirePermission("qc-orders", AccessLevel.Use)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> DeleteByKey(
            [FromQuery] string chargeId,
            [FromQuery] int documentNumber,
            [FromQuery] string? nodeId)
        {
            // Returns 204 with no body once the awaited delete completes. An exception from the
            // repository propagates out of the action instead of reaching this return.
            await qcOrdersService.DeleteAsync(chargeId, documentNumber, nodeId ?? string.Empty);
            return NoContent();
        }

        [HttpPut("by-doc-entry")]
        [RequirePermission("qc-orders", AccessLevel.Use)]
        [ProducesResponseType(typeof(QcOrderDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> UpdateByDocEntry(
            [FromQuery] int docEntry,
            [FromBody] QcOrderDto dto)
        {
            // Resolves docEntry to the composite key first, so both addressing styles end in the
            // same UpdateAsync call. The key's NodeId is used exactly as returned, without the
            // empty-string substitution applied to the query value in the by-key actions.
            var key = await qcOrdersService.FindKeyAsync(docEntry);
            // An unknown docEntry stops here with the not-found response, before any update is
            // attempted.
            if (key == null)
                return RENRIZANotFound("QC_ORDER", docEntry);

            var updated = await qcOrdersService.UpdateAsync(key.ChargeId, key.DocumentNumber, key.NodeId, dto, GetCurrentUser());
            return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("by-doc-entry")]
        [RequirePermission("qc-orders", AccessLevel.Use)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> DeleteByDocEntry([FromQuery] int docEntry)
        {
            // Uses the same resolution as UpdateByDocEntry, so the delete only runs once a key has
            // been found.
            var key = await qcOrdersService.FindKeyAsync(docEntry);
            if (key == null)
                return RENRIZANotFound("QC_ORDER", docEntry);

            await qcOrdersService.DeleteAsync(key.ChargeId, key.DocumentNumber, key.NodeId);
            return NoContent();
        }

        [HttpGet("transfer-lines")]
        [ProducesResponseType(typeof(List<QcOrderTransferLineDto>), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetTransferLines([FromQuery] int docEntry)
        {
            // Unlike GetQualityEvolution, the transfer queries in this controller have no null
            // check, so the repository's result is serialised unchanged.
            var lines = await qcOrderTransferService.GetTransferLinesAsync(docEntry);
            return new JsonResult(lines, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("transfer-info")]
        [ProducesResponseType(typeof(QcOrderTransferInfoDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetTransferInfo([FromQuery] int docEntry)
        {
            var info = await qcOrderTransferService.GetTransferInfoAsync(docEntry);
            return new JsonResult(info, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("quality-evolution")]
        [ProducesResponseType(typeof(QcOrderQualityEvolutionDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetQualityEvolution([FromQuery] int docEntry)
        {
            // A null result is mapped to the QC_ORDER not-found response keyed by docEntry.
            var result = await qualityEvolutionService.GetAsync(docEntry);
            if (result == null)
                return RENRIZANotFound("QC_ORDER", docEntry);

            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("transfer-existing-documents")]
        [ProducesResponseType(typeof(List<QcOrderTransferExistingDocumentDto>), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetTransferExistingDocuments([FromQuery] int docEntry)
        {
            var result = await qcOrderTransferService.GetExistingDocumentsAsync(docEntry);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("manual/plan-proposal")]
        [ProducesResponseType(typeof(QcOrderPlanProposalDto), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> GetPlanProposal(
            [FromQuery] string itemCode,
            [FromQuery] string whsCode,
            [FromQuery] decimal quantity,
            [FromQuery] string? cardCode,
            [FromQuery] string? version)
        {
            // The argument order differs from the query parameters: cardCode is passed before
            // whsCode, so both positions must be kept aligned if either signature changes. A
            // missing cardCode or version arrives as null.
            var proposal = await qcOrderCreationService.FindPlanProposalAsync(itemCode, cardCode, whsCode, quantity, version);
            return new JsonResult(proposal, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("manual/available-quantity")]
        [ProducesResponseType(typeof(QcOrderAvailableQuantityDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetAvailableQuantity(
            [FromQuery] string itemCode,
            [FromQuery] string whsCode,
            [FromQuery] string? distNumber)
        {
            // A missing distNumber is passed on as null, not turned into an empty string as the
            // node id is elsewhere in this controller.
            var result = await qcOrderCreationService.GetAvailableQuantityAsync(itemCode, whsCode, distNumber);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
