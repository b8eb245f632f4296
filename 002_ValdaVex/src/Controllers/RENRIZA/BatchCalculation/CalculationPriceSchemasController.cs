/*
 * Offers calculation price schema records as a read-only list. The only action returns the
 * repository's query in a 200 response and needs read access on batch-calculations.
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
    /// Shares the Batch Calculation Results tag with the header and price controllers, so all three
    /// are grouped together in the API description.
    /// </summary>
    [Route("api/renriza/CalculationPriceSchemas")]
    [Tags("Batch Calculation Results")]
    [RequirePermission("batch-calculations", AccessLevel.Read)]
    public class CalculationPriceSchemasController : BaseODataController
    {
        private readonly ICalculationPriceSchemasRepository calculationPriceSchemasService;

        public CalculationPriceSchemasController(ICalculationPriceSchemasRepository calculationPriceSchemasService)
        {
            this.calculationPriceSchemasService = calculationPriceSchemasService;
        }

        [HttpGet]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(IQueryable<CalculationPriceSchemaDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<CalculationPriceSchemaDto>> Get()
        {
            return Ok(this.calculationPriceSchemasService.Get());
        }
    }
}
