/*
 * Serves HTTP endpoints for the sampling rows of QC inspection plans, keyed by itemCode and a
 * decimal fromQuantity, with no customer part in the key. Every action forwards to the injected
 * repository. Single-record replies go out through JsonResult with RenrizaJsonOptions.PascalCase,
 * and Post and Put pass the current user for the write. The class-level permission covers every
 * action, and the write actions add AccessLevel.Update.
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

[Route("api/renriza/QcInspectionPlanSamplings")]
[Tags("QC Inspection Plan Samplings")]
[RequirePermission("qc-inspection-plans")]
public class QcInspectionPlanSamplingsController : BaseODataController
{
    private readonly IQcInspectionPlanSamplingsRepository qcInspectionPlanSamplingsService;

    public QcInspectionPlanSamplingsController(IQcInspectionPlanSamplingsRepository qcInspectionPlanSamplingsService)
    {
        this.qcInspectionPlanSamplingsService = qcInspectionPlanSamplingsService;
    }

    // GET: api/renriza/QcInspectionPlanSamplings
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcInspectionPlanSamplingDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcInspectionPlanSamplingDto>> Get()
    {
        // The repository's IQueryable is handed to Ok without being run here.
        return Ok(qcInspectionPlanSamplingsService.Get());
    }

    // GET: /api/renriza/QcInspectionPlanSamplings/by-key
    [HttpGet("by-key")]
    [ProducesResponseType(typeof(QcInspectionPlanSamplingDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetByKey(
        [FromQuery] string itemCode,
        [FromQuery] decimal fromQuantity)
    {
        // fromQuantity is bound from the query string as a decimal, so
        // ?itemCode=A&fromQuantity=10.5 calls GetByKeyAsync("A", 10.5m); the value is passed as it
        // is, with no rounding here.
        var item = await qcInspectionPlanSamplingsService.GetByKeyAsync(itemCode, fromQuantity);
        if (item == null)
            return RENRIZANotFound("QC_INSPECTION_PLAN_SAMPLING", itemCode, fromQuantity);

        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }

    // POST: /api/renriza/QcInspectionPlanSamplings
    [HttpPost]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcInspectionPlanSamplingDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Post([FromBody] QcInspectionPlanSamplingDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await qcInspectionPlanSamplingsService.CreateAsync(dto, currentUser);
        // A created record is returned with status 201 through the JsonResult's StatusCode,
        // without a Location header.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    // PUT: /api/renriza/QcInspectionPlanSamplings/by-key
    [HttpPut("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(typeof(QcInspectionPlanSamplingDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put(
        [FromQuery] string itemCode,
        [FromQuery] decimal fromQuantity,
        [FromBody] QcInspectionPlanSamplingDto dto)
    {
        var currentUser = GetCurrentUser();
        // The query pair selects the row to change and the body supplies the new values; the
        // controller does not check the two against each other.
        var updated = await qcInspectionPlanSamplingsService.UpdateAsync(itemCode, fromQuantity, dto, currentUser);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    // DELETE: /api/renriza/QcInspectionPlanSamplings/by-key
    [HttpDelete("by-key")]
    [RequirePermission("qc-inspection-plans", AccessLevel.Update)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromQuery] string itemCode,
        [FromQuery] decimal fromQuantity)
    {
        // Delete passes no user, and the reply is 204 once the awaited call returns.
        await qcInspectionPlanSamplingsService.DeleteAsync(itemCode, fromQuantity);
        return NoContent();
    }
}
