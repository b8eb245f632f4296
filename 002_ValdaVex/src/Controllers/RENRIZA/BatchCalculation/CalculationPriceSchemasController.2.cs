using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BatchCalculation;

/// <summary>
/// Handles calculation price schema operations.
/// </summary>
[Route("api/renriza/CalculationPriceSchemas")]
[Tags("Batch Calculation Results")]
[RequirePermission("batch-calculations", AccessLevel.Read)]
public class CalculationPriceSchemasController : BaseODataController
{
    /// <summary>
    /// This controller only reads. The class-level attribute requires read permission, and no
    /// action here raises it to write.
    /// </summary>
    private readonly ICalculationPriceSchemasRepository calculationPriceSchemasService;

    /// <summary>
    /// Initializes a new instance of the <see cref="CalculationPriceSchemasController"/> class.
    /// </summary>
    /// <param name="calculationPriceSchemasService">The calculation price schemas repository service.</param>
    public CalculationPriceSchemasController(ICalculationPriceSchemasRepository calculationPriceSchemasService)
    {
        this.calculationPriceSchemasService = calculationPriceSchemasService;
    }

    /// <summary>
    /// Retrieves all calculation price schemas.
    /// </summary>
    /// <returns>Queryable collection of calculation price schemas.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<CalculationPriceSchemaDto>), 200)]
    public ActionResult<IQueryable<CalculationPriceSchemaDto>> Get()
    {
        // The query is left unexecuted so OData options can filter and page it before any rows are
        // fetched.
        return Ok(calculationPriceSchemasService.Get());
    }
}
