/*
 * Plugs personnel records into the navigation base controller. Rows are drawn from the injected
 * personnel repository and each is keyed by its PersId string under the
 * api/system/navigation/personnel route.
 */
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing personnel resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/personnel")]
[Tags("Navigation")]
public class PersonnelNavigationController : BaseNavigationController<PersonnelDto>
{
    private readonly IPersonnelRepository personnelService;
    
    /// <summary>
    /// Filled by ASP.NET Core dependency injection; the repository must be registered in the
    /// service container or creating the controller fails.
    /// </summary>
    public PersonnelNavigationController(IPersonnelRepository personnelService)
    {
        this.personnelService = personnelService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<PersonnelDto> GetQuery()
    {
        return personnelService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<PersonnelDto, string>> GetKeySelector()
    {
        return x => x.PersId;
    }
}
