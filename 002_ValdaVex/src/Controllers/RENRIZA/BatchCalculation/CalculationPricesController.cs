/*
 * Lists calculation prices through one GET that returns the repository's query unchanged; only
 * read access on batch-calculations is required.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.RENRIZA.BatchCalculation
{
    [Route("api/renriza/CalculationPrices")]
    [Tags("Batch Calculation Results")]
    [RequirePermission("batch-calculations", AccessLevel.Read)]
    public class CalculationPricesController : BaseODataController
    {
        /// <summary>
        /// The only dependency; the single action reads from it and nothing writes through it.
        /// </summary>
        private readonly ICalculationPricesRepository calculationPricesService;

        public CalculationPricesController(ICalculationPricesRepository calculationPricesService)
        {
            this.calculationPricesService = calculationPricesService;
        }

        [HttpGet]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(IQueryable<CalculationPriceDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<CalculationPriceDto>> Get()
        {
            // Nothing is filtered or enumerated here; the IQueryable goes straight into the 200
            // result.
            return Ok(this.calculationPricesService.Get());
        }
    }
}
