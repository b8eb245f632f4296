/*
 * Serves unit-of-measure navigation by giving the inherited navigation controller an injected
 * repository's query and a selector. The selector uses each unit's UomCode as its string key,
 * rather than a Code property.
 */
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Services.Repositories.Entities;
namespace ValdaVex.Controllers.System.Navigation;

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

    protected override IQueryable<UnitOfMeasureDto> GetQuery() => unitsOfMeasureService.Get();

    protected override Expression<Func<UnitOfMeasureDto, string>> GetKeySelector() => x => x.UomCode;
}
