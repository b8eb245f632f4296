/*
 * Lists the warehouses of a QC order's batch, selected by document entry, for callers with Read on
 * qc-orders.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

[ApiController]
[Route("api/renriza/QcOrders")]
[Tags("QC Orders")]
[RequirePermission("qc-orders", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class QcOrderBatchWarehousesController : ControllerBase
{
    private readonly IQcOrderBatchWarehousesRepository qcOrderBatchWarehousesService;

    public QcOrderBatchWarehousesController(IQcOrderBatchWarehousesRepository qcOrderBatchWarehousesService)
    {
        this.qcOrderBatchWarehousesService = qcOrderBatchWarehousesService;
    }

    /// <summary>Returns the warehouses of the QC order's batch.</summary>
    [HttpGet("batch-warehouses")]
    [ProducesResponseType(typeof(List<QcOrderBatchWarehouseDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get([FromQuery] int docEntry)
    {
        // ToListAsync runs the repository query here, so the database work finishes before
        // serialization starts. When no rows match, the response is an empty JSON array with
        // status 200.
        var result = await qcOrderBatchWarehousesService.Get(docEntry).ToListAsync();
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
