/*
 * Adapts the generic navigation base controller to personnel groups. Routes sit under
 * api/system/navigation/personnel-groups, the repository query is the data source, and the
 * PersonnelGroup property serves as the string key.
 */
using BeasBusiness.Models.PersonnelGroup;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing personnel group resources in the system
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
    
    /// <inheritdoc />
    protected override IQueryable<PersonnelGroupDto> GetQuery()
    {
        return personnelGroupsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<PersonnelGroupDto, string>> GetKeySelector()
    {
        // Returned as an expression tree rather than a compiled delegate, so it can be composed
        // into the IQueryable that GetQuery hands back.
        return x => x.PersonnelGroup;
    }
}
