/*
 * Plugs units of measure into the navigation base controller at
 * api/system/navigation/units-of-measure, taking rows from the repository and keying them by
 * UomCode.
 */
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing units of measure resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/units-of-measure")]
[Tags("Navigation")]
public class UnitsOfMeasureNavigationController : BaseNavigationController<UnitOfMeasureDto>
{
    private readonly IUnitsOfMeasureRepository unitsOfMeasureService;
    
    public UnitsOfMeasureNavigationController(IUnitsOfMeasureRepository unitsOfMeasureService)
    {
        this.unitsOfMeasureService = unitsOfMeasureService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<UnitOfMeasureDto> GetQuery()
    {
        // Returned as an unexecuted IQueryable, so anything the caller composes on it later can
        // still be translated by the query provider.
        return unitsOfMeasureService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<UnitOfMeasureDto, string>> GetKeySelector()
    {
        // UomCode is returned as a string, which matches the single-type-argument form of the base
        // controller.
        return x => x.UomCode;
    }
}
