using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BatchCalculation;

/// <summary>
/// Handles calculation price operations.
/// </summary>
[Route("api/renriza/CalculationPrices")]
[Tags("Batch Calculation Results")]
[RequirePermission("batch-calculations", AccessLevel.Read)]
public class CalculationPricesController : BaseODataController
{
    /// <summary>
    /// Price results use the same "batch-calculations" permission key as the batch calculations
    /// themselves, so read access to the batches also gives read access to these prices.
    /// </summary>
    private readonly ICalculationPricesRepository calculationPricesService;

    /// <summary>
    /// Initializes a new instance of the <see cref="CalculationPricesController"/> class.
    /// </summary>
    /// <param name="calculationPricesService">The calculation prices repository service.</param>
    public CalculationPricesController(ICalculationPricesRepository calculationPricesService)
    {
        this.calculationPricesService = calculationPricesService;
    }

    /// <summary>
    /// Retrieves all calculation prices.
    /// </summary>
    /// <returns>Queryable collection of calculation prices.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<CalculationPriceDto>), 200)]
    public ActionResult<IQueryable<CalculationPriceDto>> Get()
    {
        // The query is returned unexecuted so OData can apply the client's query options before it
        // runs.
        return Ok(calculationPricesService.Get());
    }
}
