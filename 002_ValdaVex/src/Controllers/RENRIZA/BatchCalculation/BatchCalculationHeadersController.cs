/*
 * Exposes batch calculation header records as a read-only query endpoint. Its single GET returns
 * the repository's query inside a 200 response.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.RENRIZA.BatchCalculation
{
    /// <summary>
    /// Only a read permission on batch-calculations is declared, since the controller has no write
    /// actions to guard.
    /// </summary>
    [Route("api/renriza/BatchCalculationHeaders")]
    [Tags("Batch Calculation Results")]
    [RequirePermission("batch-calculations", AccessLevel.Read)]
    public class BatchCalculationHeadersController : BaseODataController
    {
        private readonly IBatchCalculationHeadersRepository batchCalculationHeadersService;

        public BatchCalculationHeadersController(IBatchCalculationHeadersRepository batchCalculationHeadersService)
        {
            this.batchCalculationHeadersService = batchCalculationHeadersService;
        }

        [HttpGet]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(IQueryable<BatchCalculationHeaderDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BatchCalculationHeaderDto>> Get()
        {
            // The IQueryable is not enumerated here, so any query work happens later, when the
            // result is processed after the action returns.
            return Ok(this.batchCalculationHeadersService.Get());
        }
    }
}
