/*
 * Serves statement-cycle navigation under its route. It hands the inherited navigation controller
 * two things: the query from an injected repository, and a selector that takes each cycle's Code
 * as the string key.
 */
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Services.Repositories.Entities;
namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/statement-cycles")]
[Tags("Navigation")]
public class StatementCyclesNavigationController : BaseNavigationController<StatementCycleDto>
{
    private readonly IStatementCyclesRepository statementCyclesService;

    public StatementCyclesNavigationController(IStatementCyclesRepository statementCyclesService)
    {
        this.statementCyclesService = statementCyclesService;
    }

    protected override IQueryable<StatementCycleDto> GetQuery() => statementCyclesService.Get();

    protected override Expression<Func<StatementCycleDto, string>> GetKeySelector() => x => x.Code;
}
