/*
 * Exposes HTTP endpoints for parallel-plan records of a QC inspection plan, each keyed by an item
 * code, a customer id, a sub item code and a sub customer id. Every action forwards to the
 * injected repository. Both nullable customer ids become empty strings before the call, so an
 * omitted id and an empty one address the same key. All actions need Read permission on
 * "qc-inspection-plans", and the writing actions also carry a Write requirement. Single records
 * come back as JSON with the PascalCase options.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.QcInspectionPlans;

/// <summary>
/// QC 검사계획 병행 계획 Controller
/// </summary>
[Route("api/renriza/QcInspectionPlanParallelPlans")]
[Tags("QC Inspection Plan Parallel Plans")]
[RequirePermission("qc-inspection-plans", AccessLevel.Read)]
public class QcInspectionPlanParallelPlansController : BaseODataController
{
    /// <summary>
    /// Repository kept for the controller's lifetime; all five actions delegate to it.
    /// </summary>
    private readonly IQcInspectionPlanParallelPlansRepository qcInspectionPlanParallelPlansService;
    public QcInspectionPlanParallelPlansController(IQcInspectionPlanParallelPlansRepository qcInspectionPlanParallelPlansService)
    {
        this.qcInspectionPlanParallelPlansService = qcInspectionPlanParallelPlansService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcInspectionPlanParallelPlanDto>), 200)]
    public ActionResult<IQueryable<QcInspectionPlanParallelPlanDto>> Get()
    {
        // Hands the repository's queryable to Ok as it is; this method applies no filtering or
        // paging.
        return Ok(qcInspectionPlanParallelPlansService.Get());
    }

    [HttpGet("by-key")]
    [ProducesResponseType(typeof(QcInspectionPlanParallelPlanDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetByKey(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] string subItemCode,
        [FromQuery] string? subCustomerId)
    {
        // Example: ?itemCode=A&subItemCode=B with both customer ids omitted looks up the key ("A",
        // "", "B", "").
        var result = await qcInspectionPlanParallelPlansService.GetByKeyAsync(itemCode, customerId ?? string.Empty, subItemCode, subCustomerId ?? string.Empty);
        if (result == null)
        {
            // The not-found details name only the two item codes, not the customer ids used in the
            // lookup.
            return RENRIZANotFound("QC Inspection Plan Parallel Plan", 
                ("ItemCode", itemCode),
                ("SubItemCode", subItemCode));
        }
        // The result is written as JSON with PascalCase options instead of going through Ok, so
        // the property casing comes from RenrizaJsonOptions.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcInspectionPlanParallelPlanDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] QcInspectionPlanParallelPlanDto dto)
    {
        // The caller's name from GetCurrentUser is passed to CreateAsync together with the request
        // body.
        string currentUser = GetCurrentUser();
        var result = await qcInspectionPlanParallelPlansService.CreateAsync(dto, currentUser);
        // The explicit 201 status is set on a JsonResult rather than through CreatedAtAction, so
        // no Location header is added.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcInspectionPlanParallelPlanDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] string subItemCode,
        [FromQuery] string? subCustomerId,
        [FromBody] QcInspectionPlanParallelPlanDto dto)
    {
        string currentUser = GetCurrentUser();
        // The query-string key selects the row and the body carries the new values; unlike
        // GetByKey, no null check runs before the update result is serialized.
        var result = await qcInspectionPlanParallelPlansService.UpdateAsync(itemCode, customerId ?? string.Empty, subItemCode, subCustomerId ?? string.Empty, dto, currentUser);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromQuery] string subItemCode,
        [FromQuery] string? subCustomerId)
    {
        // If DeleteAsync throws, the exception propagates and NoContent is never reached;
        // otherwise the response is an empty 204.
        await qcInspectionPlanParallelPlansService.DeleteAsync(itemCode, customerId ?? string.Empty, subItemCode, subCustomerId ?? string.Empty);
        return NoContent();
    }
}
