/*
 * Exposes HTTP endpoints for QC inspection plans keyed by item code and an optional customer id,
 * plus a cross-reference lookup for one plan. Create, update, delete and cross-reference go
 * through the injected repository's async methods. GetByKey instead filters the repository's
 * queryable itself with Entity Framework and runs synchronously. A missing customer id becomes an
 * empty string in every keyed action, so it matches only plans stored with an empty customer id.
 * Read permission covers all actions, and the writing ones also require Write.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
namespace ValdaVex.Controllers.RENRIZA.QcInspectionPlans;

/// <summary>
/// QC 검사계획 Controller
/// </summary>
[Route("api/renriza/QcInspectionPlans")]
[Tags("QC Inspection Plans")]
[RequirePermission("qc-inspection-plans", AccessLevel.Read)]
public class QcInspectionPlansController : BaseODataController
{
    /// <summary>
    /// Supplies the queryable that GetByKey filters, as well as the async write and cross-reference
    /// calls.
    /// </summary>
    private readonly IQcInspectionPlansRepository qcInspectionPlansService;
    public QcInspectionPlansController(IQcInspectionPlansRepository qcInspectionPlansService)
    {
        this.qcInspectionPlansService = qcInspectionPlansService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcInspectionPlanDto>), 200)]
    public ActionResult<IQueryable<QcInspectionPlanDto>> Get()
    {
        // Unfiltered queryable; GetByKey builds its lookup on this same source.
        return Ok(qcInspectionPlansService.Get());
    }

    [HttpGet("by-key")]
    [ProducesResponseType(typeof(QcInspectionPlanDto), 200)]
    [ProducesResponseType(404)]
    public ActionResult GetByKey(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId)
    {
        // Computed once so that the query and the not-found details use the same value.
        var effectiveCustomerId = customerId ?? string.Empty;
        // AsNoTracking keeps the fetched entity out of the change tracker because it is only read.
        // FirstOrDefault runs the query synchronously and returns a match or null. Example:
        // itemCode=A without customerId filters on ItemCode == "A" and CustomerId == "".
        var result = qcInspectionPlansService.Get()
            .AsNoTracking()
            .Where(x => x.ItemCode == itemCode && x.CustomerId == effectiveCustomerId)
            .FirstOrDefault();
        if (result == null)
        {
            return RENRIZANotFound("QC Inspection Plan", 
                ("ItemCode", itemCode),
                ("CustomerId", effectiveCustomerId));
        }
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcInspectionPlanDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] QcInspectionPlanDto dto)
    {
        string currentUser = GetCurrentUser();
        var result = await qcInspectionPlansService.CreateAsync(dto, currentUser);
        // Responds with 201 and the created plan as JSON; no Location header is set.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcInspectionPlanDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId,
        [FromBody] QcInspectionPlanDto dto)
    {
        string currentUser = GetCurrentUser();
        // No null check runs before the update result is serialized.
        var result = await qcInspectionPlansService.UpdateAsync(itemCode, customerId ?? string.Empty, dto, currentUser);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId)
    {
        // An exception from DeleteAsync skips the 204 response.
        await qcInspectionPlansService.DeleteAsync(itemCode, customerId ?? string.Empty);
        return NoContent();
    }

    /// <summary>
    /// 품번/고객 기준 QC 검사계획의 교차 참조를 조회
    /// </summary>
    [HttpGet("cross-reference")]
    [ProducesResponseType(typeof(QcInspectionPlanCrossReferenceDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetCrossReference(
        [FromQuery] string itemCode,
        [FromQuery] string? customerId)
    {
        var effectiveCustomerId = customerId ?? string.Empty;
        // Uses the same empty-string default as GetByKey, so both endpoints address the same plan
        // for the same query.
        var result = await qcInspectionPlansService.GetCrossReferenceAsync(itemCode, effectiveCustomerId);
        if (result == null)
        {
            // A null cross-reference result is reported with the plan's name and key, the same way
            // GetByKey reports a missing plan.
            return RENRIZANotFound("QC Inspection Plan", 
                ("ItemCode", itemCode),
                ("CustomerId", effectiveCustomerId));
        }
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
