/*
 * Binds the generic navigation base to resource types. Rows come from the resource-types
 * repository, and Code is the string key by which they are ordered and compared.
 */
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Ressourcenarten — prev/next traversal of
/// the resource-type list, keyed by Code.
/// </summary>
[ApiController]
[Route("api/system/navigation/resource-types")]
[Tags("Navigation")]
public class ResourceTypesNavigationController : BaseNavigationController<ResourceTypeDto>
{
    private readonly IResourceTypesRepository resourceTypesService;

    public ResourceTypesNavigationController(IResourceTypesRepository resourceTypesService)
    {
        this.resourceTypesService = resourceTypesService;
    }

    /// <summary>
    /// Returns the repository query with no filter, so every resource type it yields is part of the
    /// walk.
    /// </summary>
    protected override IQueryable<ResourceTypeDto> GetQuery()
        => resourceTypesService.Get();

    /// <summary>
    /// Kept as an expression, not a delegate, so it composes with the IQueryable from GetQuery.
    /// </summary>
    protected override Expression<Func<ResourceTypeDto, string>> GetKeySelector()
        => x => x.Code;
}
