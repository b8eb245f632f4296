/*
 * Publishes batch numbers as a read-only query. GET returns the repository's IQueryable in a 200
 * response, with no filtering in the controller.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.RENRIZA.BatchNumbers
{
    [Route("api/renriza/BatchNumbers")]
    [Tags("Batch Numbers")]
    [RequirePermissionAny(AccessLevel.Read, "batch-tracing", "batches", "qc-batches-to-verify")]
    public class BatchNumbersController : BaseODataController
    {
        private readonly IBatchNumbersRepository batchNumbersService;

        public BatchNumbersController(IBatchNumbersRepository batchNumbersService)
        {
            this.batchNumbersService = batchNumbersService;
        }

        [HttpGet]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(IQueryable<BatchNumberDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BatchNumberDto>> Get()
        {
            // The repository's query is handed over as is, without being enumerated.
            return Ok(batchNumbersService.Get());
        }
    }
}
