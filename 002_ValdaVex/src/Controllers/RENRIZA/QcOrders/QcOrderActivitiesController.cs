/*
 * Returns the analysis activities of one QC order, chosen by the docEntry query value, as a JSON
 * list. The controller-level attribute requires read permission on qc-orders.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

/// <summary>
/// Actividades de analisis de una orden QC, serializadas en PascalCase
/// mediante new JsonResult(..., RenrizaJsonOptions.PascalCase).
/// </summary>
[ApiController]
[Route("api/renriza/QcOrders")]
[Tags("QC Orders")]
[RequirePermission("qc-orders", AccessLevel.Read)]
public class QcOrderActivitiesController : ControllerBase
{
    private readonly IQcOrderActivitiesRepository qcOrderActivitiesService;

    public QcOrderActivitiesController(
        IQcOrderActivitiesRepository qcOrderActivitiesService)
    {
        this.qcOrderActivitiesService = qcOrderActivitiesService;
    }

    [HttpGet("activities")]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.QcOrder.QcOrderActivity.QcOrderActivityDto>), 200)]
    public async Task<ActionResult> Get([FromQuery] int docEntry)
    {
        // ToListAsync runs the repository query here, so the full result is in memory before
        // serialization. A docEntry that matches nothing yields an empty list.
        var activities = await qcOrderActivitiesService.Get(docEntry).ToListAsync();
        // JsonResult is given RenrizaJsonOptions.PascalCase, so this response is serialized with
        // those options rather than the app-wide defaults.
        return new JsonResult(activities, RenrizaJsonOptions.PascalCase);
    }
}
