using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for mrp scenarios
/// </summary>
[ApiController]
[Route("api/system/navigation/mrp-scenarios")]
[Tags("Navigation")]
public class MrpScenariosNavigationController : BaseNavigationController<MrpScenarioDto, int>
{
    /// <summary>
    /// This controller uses the int-keyed base, so scenarios are ordered numerically by Id.
    /// </summary>
    private readonly IMrpScenariosRepository mrpScenariosService;

    /// <summary>
    /// Initializes a new instance of the <see cref="MrpScenariosNavigationController"/> class.
    /// </summary>
    /// <param name="mrpScenariosService">The mrp scenarios service.</param>
    public MrpScenariosNavigationController(IMrpScenariosRepository mrpScenariosService)
    {
        this.mrpScenariosService = mrpScenariosService;
    }

    /// <inheritdoc/>
    protected override IQueryable<MrpScenarioDto> GetQuery() => this.mrpScenariosService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<MrpScenarioDto, int>> GetKeySelector() => x => x.Id;

    /// <inheritdoc/>
    protected override int ParseKey(string key) => int.Parse(key);
}
