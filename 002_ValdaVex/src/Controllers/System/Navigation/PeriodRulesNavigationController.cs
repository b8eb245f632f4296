/*
 * Exposes period rules to BaseNavigationController<PeriodRuleDto> under the period-rules route,
 * passing the repository query as the source and StdRglId as the string key.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.PeriodRule;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by PeriodRule key.
/// </summary>
[ApiController]
[Route("api/system/navigation/period-rules")]
[Tags("Navigation")]
public class PeriodRulesNavigationController : BaseNavigationController<PeriodRuleDto>
{
    private readonly IPeriodRulesRepository periodRulesService;

    public PeriodRulesNavigationController(IPeriodRulesRepository periodRulesService)
    {
        this.periodRulesService = periodRulesService;
    }

    protected override IQueryable<PeriodRuleDto> GetQuery() => periodRulesService.Get();

    /// <summary>
    /// Returned as an expression tree so it can be composed into the IQueryable that GetQuery
    /// produces.
    /// </summary>
    protected override global::System.Linq.Expressions.Expression<Func<PeriodRuleDto, string>> GetKeySelector() => x => x.StdRglId;
}
