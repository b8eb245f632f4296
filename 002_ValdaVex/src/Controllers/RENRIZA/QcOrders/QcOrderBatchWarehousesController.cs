/*
 * Serves the warehouse rows for a QC order's batches by document entry, needing only View
 * permission on qc-orders, and returns them as a PascalCase JSON list.
 */
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.QcOrders;

[ApiController]
[Route("api/renriza/QcOrders")]
[Tags("QC Orders")]
[RequirePermission("qc-orders", AccessLevel.View)]
public class QcOrderBatchWarehousesController : ControllerBase
{
    private readonly IQcOrderBatchWarehousesRepository qcOrderBatchWarehousesService;
    public QcOrderBatchWarehousesController(IQcOrderBatchWarehousesRepository qcOrderBatchWarehousesService)
        => this.qcOrderBatchWarehousesService = qcOrderBatchWarehousesService;

    [HttpGet("batch-warehouses")]
    [ProducesResponseType(typeof(List<QcOrderBatchWarehouseDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get([FromQuery] int docEntry)
    {
        // Get yields a query that EF Core's ToListAsync runs here, so the read happens
        // asynchronously at this point and the source must support async enumeration.
        var name = await qcOrderBatchWarehousesService.Get(docEntry).ToListAsync();
        return new JsonResult(name, RenrizaJsonOptions.PascalCase);
    }
}
