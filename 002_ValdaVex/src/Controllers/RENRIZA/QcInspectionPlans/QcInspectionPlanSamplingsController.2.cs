/*
 * Exposes HTTP endpoints for sampling rows of a QC inspection plan, keyed by item code and a
 * decimal starting quantity. Each action passes its key straight to the injected repository, and
 * the writing actions also pass the body and the caller's name. No customer id takes part in this
 * key. Read permission covers all actions, the writing ones also require Write, and single rows
 * are returned as PascalCase JSON.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.QcInspectionPlans;

/// <summary>
/// QC 검사계획 샘플링 기준
/// </summary>
[Route("api/renriza/QcInspectionPlanSamplings")]
[Tags("QC Inspection Plan Samplings")]
[RequirePermission("qc-inspection-plans", AccessLevel.Read)]
public class QcInspectionPlanSamplingsController : BaseODataController
{
    /// <summary>
    /// Repository shared by all actions of the controller.
    /// </summary>
    private readonly IQcInspectionPlanSamplingsRepository qcInspectionPlanSamplingsService;
    public QcInspectionPlanSamplingsController(IQcInspectionPlanSamplingsRepository qcInspectionPlanSamplingsService)
    {
        this.qcInspectionPlanSamplingsService = qcInspectionPlanSamplingsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcInspectionPlanSamplingDto>), 200)]
    public ActionResult<IQueryable<QcInspectionPlanSamplingDto>> Get()
    {
        // The queryable is returned without any filtering.
        return Ok(qcInspectionPlanSamplingsService.Get());
    }

    [HttpGet("by-key")]
    [ProducesResponseType(typeof(QcInspectionPlanSamplingDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetByKey(
        [FromQuery] string itemCode,
        [FromQuery] decimal fromQuantity)
    {
        // Example: itemCode=A&fromQuantity=100 passes ("A", 100m); a query value of 100.0 binds to
        // a decimal that compares equal to 100m.
        var result = await qcInspectionPlanSamplingsService.GetByKeyAsync(itemCode, fromQuantity);
        if (result == null)
        {
            // Both key parts are echoed in the not-found details.
            return RENRIZANotFound("QC Inspection Plan Sampling", 
                ("ItemCode", itemCode),
                ("FromQuantity", fromQuantity));
        }
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcInspectionPlanSamplingDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] QcInspectionPlanSamplingDto dto)
    {
        string currentUser = GetCurrentUser();
        var result = await qcInspectionPlanSamplingsService.CreateAsync(dto, currentUser);
        // Responds with 201 and the created row as JSON; no Location header is set.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcInspectionPlanSamplingDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put(
        [FromQuery] string itemCode,
        [FromQuery] decimal fromQuantity,
        [FromBody] QcInspectionPlanSamplingDto dto)
    {
        string currentUser = GetCurrentUser();
        // Unlike GetByKey, no null check runs before the update result is serialized.
        var result = await qcInspectionPlanSamplingsService.UpdateAsync(itemCode, fromQuantity, dto, currentUser);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromQuery] string itemCode,
        [FromQuery] decimal fromQuantity)
    {
        // Answers 204 only after DeleteAsync completes without throwing.
        await qcInspectionPlanSamplingsService.DeleteAsync(itemCode, fromQuantity);
        return NoContent();
    }
}
