/*
 * Provides one read-only endpoint that lists product configurations from the injected repository,
 * with no permission attribute shown on the class.
 */
using BeasBusiness.Models.ProductConfiguration;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ProductConfigurations;

[Route("api/renriza/ProductConfigurations")]
[Tags("Calculation")]
public class ProductConfigurationsController(IProductConfigurationsRepository productConfigurationsService) : BaseODataController
{
    /// <summary>
    /// The IQueryable is returned through Ok unmaterialized and enumerated when the response is
    /// serialized.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ProductConfigurationDto>), 200)]
    public ActionResult<IQueryable<ProductConfigurationDto>> Get() => Ok(productConfigurationsService.Get());
}
