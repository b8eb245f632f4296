/*
 * Exposes HTTP endpoints for the parallel-plan records of QC inspection plans, each addressed by
 * four query values: itemCode, customerId, subItemCode and subCustomerId. Every action forwards to
 * the injected repository and shapes the reply: reads return either the repository's queryable or
 * a single record, and writes pass the current user along with the body. Nullable customer ids are
 * turned into empty strings before any repository call, so an omitted id and an empty one name the
 * same key.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.QcInspectionPlans;

/// <summary>
/// The class-level permission applies to every action, and Post, Put and Delete add a second
/// RequirePermission that demands AccessLevel.Update on the same area.
/// </summary>
[Route("api/renriza/QcInspectionPlanParallelPlans")]
[Tags("QC Inspection Plan Parallel Plans")]
[RequirePermission("qc-inspection-plans")]
public class QcInspectionPlanParallelPlansController : BaseODataController
{
    /// <summary>
    /// The repository is supplied through the constructor and does every lookup and write; the
    /// controller keeps no other state.
    /// </summary>
    private readonly IQcInspectionPlanParallelPlansRepository qcInspectionPlanParallelPlansService;

    public QcInspectionPlanParallelPlansController(IQcInspectionPlanParallelPlansRepository qcInspectionPlanParallelPlansService)
    {
        this.qcInspectionPlanParallelPlansService = qcInspectionPlanParallelPlansService;
    }

    // GET: api/renriza/QcInspectionPlanParallelPlans
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcInspectionPlanParallelPlanDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcInspectionPlanParallelPlanDto>> Get()
    {
        // The repository's IQueryable is wrapped in Ok as it is; nothing here filters, pages or
        // runs it.
        return Ok(qcInspectionPlanParallelPlansService.Get());
    }

    // GET: /api/renriza/QcInspectionPlanParallelPlans/by-key
    [HttpGet("by-key")]
    [ProducesResponseType(typeof(QcInspectionPlanParallelPlanDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetByKey(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] string subItemCode,
        [FromQuery] string? subCustomerId)
    {
        // For example, ?itemCode=A&subItemCode=B with both customer ids left out calls
        // GetByKeyAsync("A", "", "B", "").
        var item = await qcInspectionPlanParallelPlansService.GetByKeyAsync(itemCode, customerId ?? string.Empty, subItemCode, subCustomerId ?? string.Empty);
        if (item == null)
            return RENRIZANotFound("QC_INSPECTION_PLAN_PARALLEL_PLAN", itemCode, subItemCode);

        // The record is serialised with RenrizaJsonOptions.PascalCase, as are the results of Post
        // and Put, so property names keep their PascalCase form.
        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }

    // POST: /api/renriza/QcInspectionPlanParallelPlans
    [HttpPost]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcInspectionPlanParallelPlanDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Post([FromBody] QcInspectionPlanParallelPlanDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await qcInspectionPlanParallelPlansService.CreateAsync(dto, currentUser);
        // The 201 status is set directly on the JsonResult, so the response carries no Location
        // header.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    // PUT: /api/renriza/QcInspectionPlanParallelPlans/by-key
    [HttpPut("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcInspectionPlanParallelPlanDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] string subItemCode,
        [FromQuery] string? subCustomerId,
        [FromBody] QcInspectionPlanParallelPlanDto dto)
    {
        var currentUser = GetCurrentUser();
        // The key comes from the query string and the new values from the body, which is passed
        // whole; the controller does not compare the body's key fields with the query values.
        var updated = await qcInspectionPlanParallelPlansService.UpdateAsync(itemCode, customerId ?? string.Empty, subItemCode, subCustomerId ?? string.Empty, dto, currentUser);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    // DELETE: /api/renriza/QcInspectionPlanParallelPlans/by-key
    [HttpDelete("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] string subItemCode,
        [FromQuery] string? subCustomerId)
    {
        // The controller makes no existence check of its own and answers 204 with no body once the
        // awaited delete completes without throwing.
        await qcInspectionPlanParallelPlansService.DeleteAsync(itemCode, customerId ?? string.Empty, subItemCode, subCustomerId ?? string.Empty);
        return NoContent();
    }
}
