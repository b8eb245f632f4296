/*
 * Serves HTTP endpoints for the positions of a QC inspection plan, each keyed by itemCode, an
 * optional customerId and an integer positionId. Every action forwards to the injected repository:
 * Get exposes its queryable, and GetByKey returns one record or a not-found reply. Post, Put and
 * Renumber pass the current user, while Delete does not. Renumber works on one itemCode and
 * customerId pair as a whole rather than on a single position. A missing customerId is turned into
 * an empty string before every repository call.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.QcInspectionPlans;

/// <summary>
/// The class-level permission covers every action, and each write action adds AccessLevel.Update.
/// </summary>
[Route("api/renriza/QcInspectionPlanPositions")]
[Tags("QC Inspection Plan Positions")]
[RequirePermission("qc-inspection-plans")]
public class QcInspectionPlanPositionsController : BaseODataController
{
    private readonly IQcInspectionPlanPositionsRepository qcInspectionPlanPositionsService;

    public QcInspectionPlanPositionsController(IQcInspectionPlanPositionsRepository qcInspectionPlanPositionsService)
    {
        this.qcInspectionPlanPositionsService = qcInspectionPlanPositionsService;
    }

    // GET: api/renriza/QcInspectionPlanPositions
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcInspectionPlanPositionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcInspectionPlanPositionDto>> Get()
    {
        // The repository's queryable is wrapped in Ok and returned without being filtered or run
        // here.
        return Ok(qcInspectionPlanPositionsService.Get());
    }

    // GET: /api/renriza/QcInspectionPlanPositions/by-key
    [HttpGet("by-key")]
    [OptimisticConcurrency("BEAS_QSARTIKEL", "itemCode", "customerId", "positionId")]
    [ProducesResponseType(typeof(QcInspectionPlanPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetByKey(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] int positionId)
    {
        // positionId binds as an int, and customerId falls back to an empty string, so
        // ?itemCode=A&positionId=3 looks up ("A", "", 3).
        var item = await qcInspectionPlanPositionsService.GetByKeyAsync(itemCode, customerId ?? string.Empty, positionId);
        if (item == null)
            return RENRIZANotFound("QC_INSPECTION_PLAN_POSITION", itemCode, customerId ?? string.Empty, positionId);

        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }

    // POST: /api/renriza/QcInspectionPlanPositions
    [HttpPost]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcInspectionPlanPositionDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Post([FromBody] QcInspectionPlanPositionDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await qcInspectionPlanPositionsService.CreateAsync(dto, currentUser);
        // The 201 status is set directly on the JsonResult, so no Location header is produced.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    // PUT: /api/renriza/QcInspectionPlanPositions/by-key
    [HttpPut("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [OptimisticConcurrency("BEAS_QSARTIKEL", "itemCode", "customerId", "positionId")]
    [ProducesResponseType(typeof(QcInspectionPlanPositionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] int positionId,
        [FromBody] QcInspectionPlanPositionDto dto)
    {
        var currentUser = GetCurrentUser();
        // The query values name the position to change, and the body carries the new values; both
        // go to the repository unchanged, together with the current user.
        var updated = await qcInspectionPlanPositionsService.UpdateAsync(itemCode, customerId ?? string.Empty, positionId, dto, currentUser);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    // DELETE: /api/renriza/QcInspectionPlanPositions/by-key
    [HttpDelete("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] int positionId)
    {
        // No existence check happens here; a delete that completes without throwing returns 204.
        await qcInspectionPlanPositionsService.DeleteAsync(itemCode, customerId ?? string.Empty, positionId);
        return NoContent();
    }

    // POST: /api/renriza/QcInspectionPlanPositions/renumber
    [HttpPost("renumber")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    public async Task<ActionResult> Renumber(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId)
    {
        var currentUser = GetCurrentUser();
        // Only the plan's itemCode and customerId and the current user are passed, with no
        // positionId, and the reply is 204 with no body.
        await qcInspectionPlanPositionsService.RenumberAsync(itemCode, customerId ?? string.Empty, currentUser);
        return NoContent();
    }
}
