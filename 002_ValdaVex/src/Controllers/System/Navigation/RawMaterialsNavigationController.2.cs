/*
 * Supplies raw materials to the navigation base controller under
 * api/system/navigation/raw-materials, pulling them from the raw materials repository and keying
 * them by Code.
 */
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing raw materials resources in the system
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
    
    /// <inheritdoc />
    protected override IQueryable<RawMaterialDto> GetQuery()
    {
        return rawMaterialsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<RawMaterialDto, string>> GetKeySelector()
    {
        // The expression stays a tree rather than a compiled delegate, so it can be composed into
        // the repository's IQueryable and translated along with it.
        return x => x.Code;
    }
}
