using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for overhead costs
/// </summary>
[ApiController]
[Route("api/system/navigation/overhead-costs")]
[Tags("Navigation")]
public class OverheadCostsNavigationController : BaseNavigationController<OverheadCostDto, int>
{
    /// <summary>
    /// This controller uses the int-keyed base, so overhead costs are ordered numerically by
    /// BuchNrId.
    /// </summary>
    private readonly IOverheadCostsRepository overheadCostsService;

    /// <summary>
    /// Initializes a new instance of the <see cref="OverheadCostsNavigationController"/> class.
    /// </summary>
    /// <param name="overheadCostsService">The overhead costs service.</param>
    public OverheadCostsNavigationController(IOverheadCostsRepository overheadCostsService)
    {
        this.overheadCostsService = overheadCostsService;
    }

    /// <inheritdoc/>
    protected override IQueryable<OverheadCostDto> GetQuery() => this.overheadCostsService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<OverheadCostDto, int>> GetKeySelector() => x => x.BuchNrId;

    /// <inheritdoc/>
    protected override int ParseKey(string key) => int.Parse(key);
}
