using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.QcInspectionPlans
{
    /// <summary>
    /// API controller for QC Inspection Plans (BEAS_QSARTIKELHAUPT) — sampling plans
    /// per item and customer.
    /// </summary>
    [Route("api/renriza/QcInspectionPlans")]
    [Tags("QC Inspection Plans")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Read)]
    public class QcInspectionPlansController : BaseODataController
    {
        private readonly IQcInspectionPlansRepository qcInspectionPlansService;

        /// <inheritdoc />
        public QcInspectionPlansController(IQcInspectionPlansRepository qcInspectionPlansService)
        {
            this.qcInspectionPlansService = qcInspectionPlansService;
        }

        /// <summary>
        /// Returns all QC Inspection Plans.
        /// </summary>
        /// <returns>An IQueryable of QcInspectionPlanDto.</returns>
        /// <response code="200">Returns the list of QC Inspection Plans.</response>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<QcInspectionPlanDto>), 200)]
        public ActionResult<IQueryable<QcInspectionPlanDto>> Get()
        {
            // The query is returned unexecuted, so the rows are only read when the response is
            // written, after any query options have been applied.
            return Ok(qcInspectionPlansService.Get());
        }

        /// <summary>
        /// Returns a QC Inspection Plan by composite key (itemCode + customerId).
        /// </summary>
        /// <param name="itemCode">Item code (article number).</param>
        /// <param name="customerId">Customer id. Defaults to empty string when null.</param>
        /// <returns>The QcInspectionPlanDto.</returns>
        /// <response code="200">Returns the QC Inspection Plan.</response>
        /// <response code="404">QC Inspection Plan not found.</response>
        [HttpGet("by-key")]
        [OptimisticConcurrency("BEAS_QSARTIKELHAUPT", new[] { "itemCode", "customerId" }, Including = new[] { "BEAS_QSARTIKELSUB" })]
        [ProducesResponseType(typeof(QcInspectionPlanDto), 200)]
        [ProducesResponseType(404)]
        public ActionResult GetByKey([FromQuery] string itemCode, [FromQuery] string? customerId)
        {
            // A missing customerId becomes an empty string, so a plan stored without a customer is
            // found by leaving the parameter out. Put, Delete and GetCrossReference apply the same
            // rule, so one key addresses the same row in all four.
            var effectiveCustomerId = customerId ?? string.Empty;
            // AsNoTracking keeps this read-only lookup out of the change tracker. FirstOrDefault
            // returns the first row matching both key parts, or null when none does.
            var plan = qcInspectionPlansService.Get()
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode && x.CustomerId == effectiveCustomerId)
                .FirstOrDefault();

            if (plan == null)
            {
                // The not-found response reports the normalized customer id, so a null from the
                // client appears as an empty string.
                return RENRIZANotFound("QC_INSPECTION_PLAN", itemCode, effectiveCustomerId);
            }

            // The plan is written through JsonResult with the PascalCase options, not Ok, so the
            // property casing comes from RenrizaJsonOptions rather than the default serializer
            // settings.
            return new JsonResult(plan, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Creates a new QC Inspection Plan.
        /// </summary>
        /// <param name="dto">The QC Inspection Plan to create.</param>
        /// <returns>The created QcInspectionPlanDto.</returns>
        /// <response code="201">QC Inspection Plan created successfully.</response>
        /// <response code="400">Invalid data.</response>
        [HttpPost]
        [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
        [ProducesResponseType(typeof(QcInspectionPlanDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Post([FromBody] QcInspectionPlanDto dto)
        {
            var userId = GetCurrentUser();
            // The current user is passed so the repository can record who created the plan.
            // Validation and duplicate handling happen inside CreateAsync.
            var result = await qcInspectionPlansService.CreateAsync(dto, userId);

            // The created plan is returned as 201 with a body but no Location header, because the
            // by-key route takes its key from the query string.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase)
            {
                StatusCode = StatusCodes.Status201Created
            };
        }

        /// <summary>
        /// Updates an existing QC Inspection Plan by composite key.
        /// </summary>
        /// <param name="itemCode">Item code (article number).</param>
        /// <param name="customerId">Customer id. Defaults to empty string when null.</param>
        /// <param name="dto">The QC Inspection Plan data to update.</param>
        /// <returns>The updated QcInspectionPlanDto.</returns>
        /// <response code="200">QC Inspection Plan updated successfully.</response>
        /// <response code="400">Invalid data.</response>
        /// <response code="404">QC Inspection Plan not found.</response>
        [HttpPut("by-key")]
        [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_QSARTIKELHAUPT", new[] { "itemCode", "customerId" }, Including = new[] { "BEAS_QSARTIKELSUB" })]
        [ProducesResponseType(typeof(QcInspectionPlanDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Put([FromQuery] string itemCode, [FromQuery] string? customerId, [FromBody] QcInspectionPlanDto dto)
        {
            var userId = GetCurrentUser();
            // Both key parts come from the query string, not from the body. A key inside the dto
            // plays no part in choosing which plan is updated.
            var result = await qcInspectionPlansService.UpdateAsync(itemCode, customerId ?? string.Empty, dto, userId);

            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Deletes a QC Inspection Plan by composite key.
        /// </summary>
        /// <param name="itemCode">Item code (article number).</param>
        /// <param name="customerId">Customer id. Defaults to empty string when null.</param>
        /// <returns>No content.</returns>
        /// <response code="204">QC Inspection Plan deleted successfully.</response>
        /// <response code="404">QC Inspection Plan not found.</response>
        [HttpDelete("by-key")]
        [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromQuery] string itemCode, [FromQuery] string? customerId)
        {
            // NoContent is returned only if DeleteAsync completes. The not-found case is whatever
            // the repository does for an unknown key.
            await qcInspectionPlansService.DeleteAsync(itemCode, customerId ?? string.Empty);
            return NoContent();
        }

        /// <summary>
        /// Returns a cross-reference of a QC Inspection Plan.
        /// </summary>
        /// <param name="itemCode">Item code (article number).</param>
        /// <param name="customerId">Customer id. Defaults to empty string when null.</param>
        /// <returns>The QcInspectionPlanCrossReferenceDto.</returns>
        /// <response code="200">Returns the cross-reference data.</response>
        /// <response code="404">QC Inspection Plan not found.</response>
        [HttpGet("cross-reference")]
        [ProducesResponseType(typeof(QcInspectionPlanCrossReferenceDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetCrossReference([FromQuery] string itemCode, [FromQuery] string? customerId)
        {
            var effectiveCustomerId = customerId ?? string.Empty;
            // A null result means no plan exists for this item and customer pair, and it is
            // reported the same way as in GetByKey.
            var crossReference = await qcInspectionPlansService.GetCrossReferenceAsync(itemCode, effectiveCustomerId);

            if (crossReference == null)
            {
                return RENRIZANotFound("QC_INSPECTION_PLAN", itemCode, effectiveCustomerId);
            }

            return new JsonResult(crossReference, RenrizaJsonOptions.PascalCase);
        }
    }
}
