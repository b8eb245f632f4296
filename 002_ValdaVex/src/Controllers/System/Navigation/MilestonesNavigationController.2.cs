using BeasBusiness.Models.Milestone;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for milestones
/// </summary>
[ApiController]
[Route("api/system/navigation/milestones")]
[Tags("Navigation")]
public class MilestonesNavigationController : BaseNavigationController<MilestoneDto>
{
    /// <summary>
    /// This controller only supplies the query and the string Code key. The base class handles the
    /// stepping.
    /// </summary>
    private readonly IMilestonesRepository milestonesService;

    /// <summary>
    /// Initializes a new instance of the <see cref="MilestonesNavigationController"/> class.
    /// </summary>
    /// <param name="milestonesService">The milestones service.</param>
    public MilestonesNavigationController(IMilestonesRepository milestonesService)
    {
        this.milestonesService = milestonesService;
    }

    /// <inheritdoc/>
    protected override IQueryable<MilestoneDto> GetQuery() => this.milestonesService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<MilestoneDto, string>> GetKeySelector() => x => x.Code;
}
