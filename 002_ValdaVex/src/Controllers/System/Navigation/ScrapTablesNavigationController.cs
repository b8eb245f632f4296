/*
 * Binds the generic navigation base to scrap tables. The scrap-tables repository supplies the
 * rows, and their string Code is the key used to order them and find neighbours.
 */
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Ausschuss-Tabellen (scrap tables) — prev/next
/// traversal of the scrap-table list, keyed by Code.
/// </summary>
[ApiController]
[Route("api/system/navigation/scrap-tables")]
[Tags("Navigation")]
public class ScrapTablesNavigationController : BaseNavigationController<ScrapTableDto>
{
    private readonly IScrapTablesRepository scrapTablesService;

    public ScrapTablesNavigationController(IScrapTablesRepository scrapTablesService)
    {
        this.scrapTablesService = scrapTablesService;
    }

    /// <summary>
    /// Returns the repository query as is, with no filter on which scrap tables are navigable.
    /// </summary>
    protected override IQueryable<ScrapTableDto> GetQuery()
        => scrapTablesService.Get();

    /// <summary>
    /// Kept as an expression tree so it can be composed into the IQueryable above.
    /// </summary>
    protected override Expression<Func<ScrapTableDto, string>> GetKeySelector()
        => x => x.Code;
}
