/*
 * Exposes resource types through the string-keyed navigation base controller. They are sourced
 * from the resource types repository under api/system/navigation/resource-types and keyed by Code.
 */
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing resource type resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/resource-types")]
[Tags("Navigation")]
public class ResourceTypesNavigationController : BaseNavigationController<ResourceTypeDto>
{
    private readonly IResourceTypesRepository resourceTypesService;
    
    /// <summary>
    /// Injected by ASP.NET Core; if the repository has no service registration, the error surfaces
    /// when the controller is created.
    /// </summary>
    public ResourceTypesNavigationController(IResourceTypesRepository resourceTypesService)
    {
        this.resourceTypesService = resourceTypesService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<ResourceTypeDto> GetQuery()
    {
        return resourceTypesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<ResourceTypeDto, string>> GetKeySelector()
    {
        return x => x.Code;
    }
}
