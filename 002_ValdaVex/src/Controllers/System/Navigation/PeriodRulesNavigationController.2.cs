using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for period rules
/// </summary>
[ApiController]
[Route("api/system/navigation/period-rules")]
[Tags("Navigation")]
public class PeriodRulesNavigationController : BaseNavigationController<PeriodRuleDto>
{
    /// <summary>
    /// This controller only supplies the query and the string StdRglId key to the base navigation.
    /// </summary>
    private readonly IPeriodRulesRepository periodRulesService;

    /// <summary>
    /// Initializes a new instance of the <see cref="PeriodRulesNavigationController"/> class.
    /// </summary>
    /// <param name="periodRulesService">The period rules service.</param>
    public PeriodRulesNavigationController(IPeriodRulesRepository periodRulesService)
    {
        this.periodRulesService = periodRulesService;
    }

    /// <inheritdoc/>
    protected override IQueryable<PeriodRuleDto> GetQuery() => this.periodRulesService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<PeriodRuleDto, string>> GetKeySelector() => x => x.StdRglId;
}
