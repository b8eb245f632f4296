/*
 * Connects shift definitions to the navigation base controller under
 * api/system/navigation/shift-definitions. Definitions are drawn from the repository and each is
 * keyed by its SchichtId string.
 */
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing shift definition resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/shift-definitions")]
[Tags("Navigation")]
public class ShiftDefinitionsNavigationController : BaseNavigationController<ShiftDefinitionDto>
{
    private readonly IShiftDefinitionsRepository shiftDefinitionsService;
    
    public ShiftDefinitionsNavigationController(IShiftDefinitionsRepository shiftDefinitionsService)
    {
        this.shiftDefinitionsService = shiftDefinitionsService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<ShiftDefinitionDto> GetQuery()
    {
        return shiftDefinitionsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<ShiftDefinitionDto, string>> GetKeySelector()
    {
        // A string key needs no ParseKey override here; only the int-keyed controllers define one,
        // to turn the string form into an int.
        return x => x.SchichtId;
    }
}
