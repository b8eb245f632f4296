/*
 * Exposes batch warehouse stock rows through one read-only GET for callers with read access on
 * either batches or qc-orders.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Batch;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BatchWarehouseStocks;

[Route("api/renriza/BatchWarehouseStocks")]
[Microsoft.AspNetCore.Http.Tags("BatchWarehouseStocks")]
[RequirePermissionAny(AccessLevel.Read, "batches", "qc-orders")]
public class BatchWarehouseStocksController(IBatchWarehouseStocksRepository batchWarehouseStocksService) : BaseODataController
{
    /// <summary>
    /// The action hands back the repository's IQueryable inside Ok rather than a list, so the rows
    /// are not enumerated inside this action.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BatchWarehouseStockDto>), 200)]
    public ActionResult<IQueryable<BatchWarehouseStockDto>> Get() => Ok(batchWarehouseStocksService.Get());
}
