/*
 * Binds resource groups to the navigation base controller. Routes live under
 * api/system/navigation/resource-groups, the repository's Get query is the data source, and Code
 * is the key.
 */
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing resource group resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/resource-groups")]
[Tags("Navigation")]
public class ResourceGroupsNavigationController : BaseNavigationController<ResourceGroupDto>
{
    private readonly IResourceGroupsRepository resourceGroupsService;
    
    public ResourceGroupsNavigationController(IResourceGroupsRepository resourceGroupsService)
    {
        this.resourceGroupsService = resourceGroupsService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<ResourceGroupDto> GetQuery()
    {
        // Passed back untouched, so any filter that the repository's Get applies is the only one
        // at this level.
        return resourceGroupsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<ResourceGroupDto, string>> GetKeySelector()
    {
        return x => x.Code;
    }
}
