/*
 * Serves warehouse-rule navigation through the inherited navigation controller. It uses an
 * injected repository's query and a composite string key, because a rule is identified by Code and
 * Type together.
 */
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Services.Repositories.Entities;
namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/warehouse-rules")]
[Tags("Navigation")]
public class WarehouseRulesNavigationController : BaseNavigationController<WarehouseRuleDto>
{
    private readonly IWarehouseRulesRepository warehouseRulesService;

    public WarehouseRulesNavigationController(IWarehouseRulesRepository warehouseRulesService)
    {
        this.warehouseRulesService = warehouseRulesService;
    }

    protected override IQueryable<WarehouseRuleDto> GetQuery() => warehouseRulesService.Get();

    /// <summary>
    /// Code and Type are joined with "~~", so Code "A1" and Type "B" give the key "A1~~B".
    /// </summary>
    protected override Expression<Func<WarehouseRuleDto, string>> GetKeySelector() => x => x.Code + "~~" + x.Type;
}
