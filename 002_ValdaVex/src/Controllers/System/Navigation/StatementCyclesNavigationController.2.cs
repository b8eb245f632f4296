/*
 * Adapts statement cycles to the navigation base controller, reading them from the statement
 * cycles repository and keying them by Code under api/system/navigation/statement-cycles.
 */
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing statement cycles resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/statement-cycles")]
[Tags("Navigation")]
public class StatementCyclesNavigationController : BaseNavigationController<StatementCycleDto>
{
    private readonly IStatementCyclesRepository statementCyclesService;
    
    /// <summary>
    /// Constructor injection is the only way the repository reaches this controller; the field is
    /// readonly and never reassigned, so GetQuery always uses the instance given here.
    /// </summary>
    public StatementCyclesNavigationController(IStatementCyclesRepository statementCyclesService)
    {
        this.statementCyclesService = statementCyclesService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<StatementCycleDto> GetQuery()
    {
        return statementCyclesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<StatementCycleDto, string>> GetKeySelector()
    {
        return x => x.Code;
    }
}
