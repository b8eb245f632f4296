/*
 * Exposes HTTP endpoints for position records of a QC inspection plan, keyed by item code,
 * customer id and an integer position id. A renumber action works on all positions of one
 * item/customer plan at once. Each action delegates to the injected positions repository and
 * applies ?? string.Empty to customerId before the call. Read permission on "qc-inspection-plans"
 * covers every action, and the create, update, delete and renumber actions also require Write.
 * Found or changed records are serialized with the PascalCase options.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.QcInspectionPlans;

/// <summary>
/// QC 검사계획 포지션 Controller
/// </summary>
[Route("api/renriza/QcInspectionPlanPositions")]
[Tags("QC Inspection Plan Positions")]
[RequirePermission("qc-inspection-plans", AccessLevel.Read)]
public class QcInspectionPlanPositionsController : BaseODataController
{
    /// <summary>
    /// Single repository used by every action, Renumber included.
    /// </summary>
    private readonly IQcInspectionPlanPositionsRepository qcInspectionPlanPositionsService;
    public QcInspectionPlanPositionsController(IQcInspectionPlanPositionsRepository qcInspectionPlanPositionsService)
    {
        this.qcInspectionPlanPositionsService = qcInspectionPlanPositionsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcInspectionPlanPositionDto>), 200)]
    public ActionResult<IQueryable<QcInspectionPlanPositionDto>> Get()
    {
        // Returns the repository's queryable unchanged; nothing is filtered here.
        return Ok(qcInspectionPlanPositionsService.Get());
    }

    [HttpGet("by-key")]
    [ProducesResponseType(typeof(QcInspectionPlanPositionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetByKey(
        [FromQuery] string itemCode,
        [FromQuery] string customerId,
        [FromQuery] int positionId)
    {
        // Example: itemCode=X&customerId=C1&positionId=3 queries the key ("X", "C1", 3).
        var result = await qcInspectionPlanPositionsService.GetByKeyAsync(itemCode, customerId ?? string.Empty, positionId);
        if (result == null)
        {
            // Unlike the parallel-plan lookup, all three key parts appear in the not-found
            // details.
            return RENRIZANotFound("QC Inspection Plan Position", 
                ("ItemCode", itemCode),
                ("CustomerId", customerId ?? string.Empty),
                ("PositionId", positionId));
        }
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcInspectionPlanPositionDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] QcInspectionPlanPositionDto dto)
    {
        string currentUser = GetCurrentUser();
        // The body goes to CreateAsync unchanged, together with the caller's name; the response
        // carries whatever CreateAsync returns.
        var result = await qcInspectionPlanPositionsService.CreateAsync(dto, currentUser);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcInspectionPlanPositionDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put(
        [FromQuery] string itemCode,
        [FromQuery] string customerId,
        [FromQuery] int positionId,
        [FromBody] QcInspectionPlanPositionDto dto)
    {
        string currentUser = GetCurrentUser();
        // The three query values select the row to change; no null check runs before the update
        // result is serialized.
        var result = await qcInspectionPlanPositionsService.UpdateAsync(itemCode, customerId ?? string.Empty, positionId, dto, currentUser);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromQuery] string itemCode,
        [FromQuery] string customerId,
        [FromQuery] int positionId)
    {
        // A repository exception skips NoContent; success always answers with an empty 204.
        await qcInspectionPlanPositionsService.DeleteAsync(itemCode, customerId ?? string.Empty, positionId);
        return NoContent();
    }

    /// <summary>
    /// 품번/고객 기준 QC 검사계획(itemCode + customerId)의 포지션 번호를 재채번
    /// </summary>
    [HttpPost("renumber")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(204)]
    public async Task<ActionResult> Renumber(
        [FromQuery] string itemCode,
        [FromQuery] string customerId)
    {
        string currentUser = GetCurrentUser();
        // Only the item code and customer id are passed, so the call covers the whole plan rather
        // than one position. The caller's name goes along, and the action answers 204 without
        // returning the new numbers.
        await qcInspectionPlanPositionsService.RenumberAsync(itemCode, customerId ?? string.Empty, currentUser);
        return NoContent();
    }
}
