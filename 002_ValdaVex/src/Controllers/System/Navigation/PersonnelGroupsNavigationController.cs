/*
 * Plugs personnel groups into BaseNavigationController<PersonnelGroupDto> under the
 * personnel-groups route: GetQuery supplies the rows from the repository and GetKeySelector names
 * the string key.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.PersonnelGroup;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by PersonnelGroup key.
/// </summary>
[ApiController]
[Route("api/system/navigation/personnel-groups")]
[Tags("Navigation")]
public class PersonnelGroupsNavigationController : BaseNavigationController<PersonnelGroupDto>
{
    private readonly IPersonnelGroupsRepository personnelGroupsService;

    public PersonnelGroupsNavigationController(IPersonnelGroupsRepository personnelGroupsService)
    {
        this.personnelGroupsService = personnelGroupsService;
    }

    protected override IQueryable<PersonnelGroupDto> GetQuery() => personnelGroupsService.Get();

    /// <summary>
    /// The key is the PersonnelGroup property itself, read from each row of the query that GetQuery
    /// returns.
    /// </summary>
    protected override global::System.Linq.Expressions.Expression<Func<PersonnelGroupDto, string>> GetKeySelector() => x => x.PersonnelGroup;
}
