/*
 * Registers production types for navigation under the production-types route, giving
 * BaseNavigationController<ProductionTypeDto> the repository rows and Code as their string key.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.ProductionType;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by ProductionType key.
/// </summary>
[ApiController]
[Route("api/system/navigation/production-types")]
[Tags("Navigation")]
public class ProductionTypesNavigationController : BaseNavigationController<ProductionTypeDto>
{
    private readonly IProductionTypesRepository productionTypesService;

    public ProductionTypesNavigationController(IProductionTypesRepository productionTypesService)
    {
        this.productionTypesService = productionTypesService;
    }

    protected override IQueryable<ProductionTypeDto> GetQuery() => productionTypesService.Get();

    /// <summary>
    /// Code is the string key here, as it is in the QC blockage reason, QC group and QC template
    /// controllers.
    /// </summary>
    protected override global::System.Linq.Expressions.Expression<Func<ProductionTypeDto, string>> GetKeySelector() => x => x.Code;
}
