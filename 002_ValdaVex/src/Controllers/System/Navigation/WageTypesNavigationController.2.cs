/*
 * Exposes wage types through the navigation base controller, sourcing them from the wage types
 * repository and using the WageType string property as the key.
 */
using BeasBusiness.Models.WageType;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing wage types resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/wage-types")]
[Tags("Navigation")]
public class WageTypesNavigationController : BaseNavigationController<WageTypeDto>
{
    private readonly IWageTypesRepository wageTypesService;
    
    public WageTypesNavigationController(IWageTypesRepository wageTypesService)
    {
        this.wageTypesService = wageTypesService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<WageTypeDto> GetQuery()
    {
        return wageTypesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<WageTypeDto, string>> GetKeySelector()
    {
        // Kept as an expression tree so it can be used inside the repository query instead of
        // being applied after rows are loaded.
        return x => x.WageType;
    }
}
