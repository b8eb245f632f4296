/*
 * Returns batch stock rows as a read-only query, passing the repository's IQueryable straight into
 * a 200 response.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.RENRIZA.BatchStocks
{
    [Route("api/renriza/BatchStocks")]
    [Tags("BatchStocks")]
    [RequirePermission("batches", AccessLevel.Read)]
    public class BatchStocksController : BaseODataController
    {
        private readonly IBatchStocksRepository batchStocksService;

        public BatchStocksController(IBatchStocksRepository batchStocksService)
        {
            this.batchStocksService = batchStocksService;
        }

        [HttpGet]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(IQueryable<BatchStockDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BatchStockDto>> Get()
        {
            // No filtering or enumeration happens here; the query is returned as the repository
            // builds it.
            return Ok(batchStocksService.Get());
        }
    }
}
