/*
 * Serves wage-type navigation through the inherited navigation controller. It supplies an injected
 * repository's query and a selector whose string key is each record's WageType value.
 */
using BeasBusiness.Models.WageType;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/wage-types")]
[Tags("Navigation")]
public class WageTypesNavigationController : BaseNavigationController<WageTypeDto>
{
    private readonly IWageTypesRepository wageTypesService;

    public WageTypesNavigationController(IWageTypesRepository wageTypesService)
    {
        this.wageTypesService = wageTypesService;
    }

    protected override IQueryable<WageTypeDto> GetQuery() => wageTypesService.Get();

    protected override Expression<Func<WageTypeDto, string>> GetKeySelector() => x => x.WageType;
}
