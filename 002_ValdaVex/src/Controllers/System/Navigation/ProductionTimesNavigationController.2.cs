/*
 * Serves production times through the int-keyed navigation base controller. Records come from the
 * repository and are keyed by BuchNrId, and ParseKey converts string keys with int.Parse.
 */
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing production times resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/production-times")]
[Tags("Navigation")]
public class ProductionTimesNavigationController : BaseNavigationController<ProductionTimeDto, int>
{
    private readonly IProductionTimesRepository productionTimesService;
    
    public ProductionTimesNavigationController(IProductionTimesRepository productionTimesService)
    {
        this.productionTimesService = productionTimesService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<ProductionTimeDto> GetQuery()
    {
        return productionTimesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<ProductionTimeDto, int>> GetKeySelector()
    {
        // BuchNrId has to be an int to satisfy this signature. ParseKey("7") gives 7, while an
        // empty or non-numeric string throws FormatException rather than returning a default.
        return x => x.BuchNrId;
    }

    /// <inheritdoc />
    protected override int ParseKey(string key) => int.Parse(key);
}
