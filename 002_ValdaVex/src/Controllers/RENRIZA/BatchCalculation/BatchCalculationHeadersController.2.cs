/*
 * Exposes batch calculation result headers as a read-only collection under
 * api/renriza/BatchCalculationHeaders, with a class-level read permission on batch-calculations.
 * The single action hands the repository's IQueryable straight to Ok. The controller never
 * enumerates it, so any shaping of the result happens after this method returns.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.BatchCalculation
{
    /// <summary>
    /// 批量ID计算结果头
    /// </summary>
    [Route("api/renriza/BatchCalculationHeaders")]
    [Tags("Batch Calculation Results")]
    [RequirePermission("batch-calculations", AccessLevel.Read)]
    public class BatchCalculationHeadersController : BaseODataController
    {
        /// <summary>
        /// Injected once per controller instance and used only by Get.
        /// </summary>
        private readonly IBatchCalculationHeadersRepository batchCalculationHeadersService;

        /// <summary>
        /// 初始化批量ID计算结果头控制器
        /// </summary>
        public BatchCalculationHeadersController(IBatchCalculationHeadersRepository batchCalculationHeadersService)
        {
            this.batchCalculationHeadersService = batchCalculationHeadersService;
        }

        /// <summary>
        /// 获取所有批量ID计算结果头
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BatchCalculationHeaderDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BatchCalculationHeaderDto>> Get()
        {
            return Ok(batchCalculationHeadersService.Get());
        }
    }
}
