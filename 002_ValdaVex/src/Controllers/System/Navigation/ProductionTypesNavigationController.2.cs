/*
 * Makes production types available through the string-keyed navigation base controller. The route
 * prefix is api/system/navigation/production-types, rows come from the repository, and Code is the
 * key.
 */
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing production type resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/production-types")]
[Tags("Navigation")]
public class ProductionTypesNavigationController : BaseNavigationController<ProductionTypeDto>
{
    /// <summary>
    /// Read only by GetQuery; being private, the base class cannot touch this field and gets rows
    /// through that override instead.
    /// </summary>
    private readonly IProductionTypesRepository productionTypesService;
    
    public ProductionTypesNavigationController(IProductionTypesRepository productionTypesService)
    {
        this.productionTypesService = productionTypesService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<ProductionTypeDto> GetQuery()
    {
        return productionTypesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<ProductionTypeDto, string>> GetKeySelector()
    {
        return x => x.Code;
    }
}
