/*
 * Supplies personnel rows and their PersId string key to BaseNavigationController<PersonnelDto>,
 * and adds no endpoints of its own.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.Personnel;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by Personnel key.
/// </summary>
[ApiController]
[Route("api/system/navigation/personnel")]
[Tags("Navigation")]
public class PersonnelNavigationController : BaseNavigationController<PersonnelDto>
{
    /// <summary>
    /// Injected repository; GetQuery calls its Get method again each time it runs.
    /// </summary>
    private readonly IPersonnelRepository personnelService;

    public PersonnelNavigationController(IPersonnelRepository personnelService)
    {
        this.personnelService = personnelService;
    }

    protected override IQueryable<PersonnelDto> GetQuery() => personnelService.Get();

    protected override global::System.Linq.Expressions.Expression<Func<PersonnelDto, string>> GetKeySelector() => x => x.PersId;
}
