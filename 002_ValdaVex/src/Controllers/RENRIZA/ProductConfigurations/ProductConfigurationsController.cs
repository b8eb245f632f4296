/*
 * Offers a single read-only endpoint that returns the product-configuration queryable from the
 * repository. There is no keyed lookup, and this class declares no permission attribute.
 */
using System.Linq;
using BeasBusiness.Models.ProductConfiguration;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ProductConfigurations;

[Route("api/renriza/ProductConfigurations")]
[Tags("Calculation")]
public class ProductConfigurationsController : BaseODataController
{
    private readonly IProductConfigurationsRepository productConfigurationsService;

    public ProductConfigurationsController(IProductConfigurationsRepository productConfigurationsService)
    {
        this.productConfigurationsService = productConfigurationsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ProductConfigurationDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ProductConfigurationDto>> Get()
    {
        // The queryable is passed back without being enumerated, so it executes only when the
        // response is serialized.
        return Ok(productConfigurationsService.Get());
    }
}
