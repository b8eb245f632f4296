/*
 * Binds the generic navigation base to raw materials. The serials repository is not involved here:
 * rows come from the raw-materials repository and are ordered and compared by their string Code.
 */
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Raw Materials (Rohwaren) — prev/next
/// traversal of the Rohwaren list, keyed by Code.
/// </summary>
[ApiController]
[Route("api/system/navigation/raw-materials")]
[Tags("Navigation")]
public class RawMaterialsNavigationController : BaseNavigationController<RawMaterialDto>
{
    private readonly IRawMaterialsRepository rawMaterialsService;

    public RawMaterialsNavigationController(IRawMaterialsRepository rawMaterialsService)
    {
        this.rawMaterialsService = rawMaterialsService;
    }

    /// <summary>
    /// Returns the repository query unfiltered, so every row it yields takes part in the walk.
    /// </summary>
    protected override IQueryable<RawMaterialDto> GetQuery()
        => rawMaterialsService.Get();

    /// <summary>
    /// Given as an expression tree, not a compiled delegate, so it can be composed into the
    /// IQueryable returned above.
    /// </summary>
    protected override Expression<Func<RawMaterialDto, string>> GetKeySelector()
        => x => x.Code;
}
