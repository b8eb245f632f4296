/*
 * Binds the generic navigation base to resource groups. Rows come from the resource-groups
 * repository, and the string Code serves as the key for ordering and for locating neighbours.
 */
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Ressourcengruppen — prev/next traversal
/// of the resource-group list, keyed by Code.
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

    /// <summary>
    /// Returns the repository query as is; no filter narrows which resource groups can be reached.
    /// </summary>
    protected override IQueryable<ResourceGroupDto> GetQuery()
        => resourceGroupsService.Get();

    /// <summary>
    /// Kept as an expression tree so it stays composable with the IQueryable above.
    /// </summary>
    protected override Expression<Func<ResourceGroupDto, string>> GetKeySelector()
        => x => x.Code;
}
