/*
 * Adapts resources to the navigation base controller, with the resources repository as the data
 * source and the Code string as each record's key.
 */
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing resource resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/resources")]
[Tags("Navigation")]
public class ResourcesNavigationController : BaseNavigationController<ResourceDto>
{
    private readonly IResourcesRepository resourcesService;
    
    public ResourcesNavigationController(IResourcesRepository resourcesService)
    {
        this.resourcesService = resourcesService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<ResourceDto> GetQuery()
    {
        return resourcesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<ResourceDto, string>> GetKeySelector()
    {
        // Code must be a string to match this signature; switching to the int-keyed base form
        // would also need a ParseKey override, as the int-keyed controllers have.
        return x => x.Code;
    }
}
