/*
 * Provides int-keyed navigation for production times by BuchNrId. This is the same key field the
 * overhead cost controller uses, but here BaseNavigationController<ProductionTimeDto, int> handles
 * it instead of hand-written endpoints.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.ProductionTime;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by ProductionTime key.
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

    protected override IQueryable<ProductionTimeDto> GetQuery() => productionTimesService.Get();

    protected override global::System.Linq.Expressions.Expression<Func<ProductionTimeDto, int>> GetKeySelector() => x => x.BuchNrId;

    /// <summary>
    /// int.Parse throws FormatException on non-numeric text such as "x1" and OverflowException for
    /// values outside the int range.
    /// </summary>
    protected override int ParseKey(string key) => int.Parse(key);
}
