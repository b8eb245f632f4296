/*
 * Serves scrap tables through the string-keyed navigation base controller, with the scrap tables
 * repository providing rows and Code acting as the key.
 */
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing scrap tables resources in the system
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
    
    /// <inheritdoc />
    protected override IQueryable<ScrapTableDto> GetQuery()
    {
        // The query is handed on without being enumerated, so it runs only when the caller
        // executes it, for example by iterating or materializing it.
        return scrapTablesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<ScrapTableDto, string>> GetKeySelector()
    {
        return x => x.Code;
    }
}
