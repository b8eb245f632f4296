/*
 * Binds the generic navigation base to shift definitions. Rows come from the shift-definitions
 * repository and are ordered and compared by the string SchichtId rather than a Code column.
 */
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Schichttypen — prev/next traversal of the
/// shift-type list, keyed by SchichtId.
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

    /// <summary>
    /// Returns the repository query unfiltered, so every shift definition it yields takes part in
    /// the walk.
    /// </summary>
    protected override IQueryable<ShiftDefinitionDto> GetQuery()
        => shiftDefinitionsService.Get();

    /// <summary>
    /// Kept as an expression tree so it composes with the IQueryable from GetQuery.
    /// </summary>
    protected override Expression<Func<ShiftDefinitionDto, string>> GetKeySelector()
        => x => x.SchichtId;
}
