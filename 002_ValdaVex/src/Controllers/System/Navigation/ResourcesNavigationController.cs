/*
 * Binds the generic navigation base to resources. The resources repository supplies the rows, and
 * their string Code is used to order them and step between them.
 */
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Ressources — prev/next traversal of the
/// resource list, keyed by Code.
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

    /// <summary>
    /// Returns the repository query unfiltered, so every resource it yields is reachable.
    /// </summary>
    protected override IQueryable<ResourceDto> GetQuery()
        => resourcesService.Get();

    /// <summary>
    /// Kept as an expression tree so it composes with the query above.
    /// </summary>
    protected override Expression<Func<ResourceDto, string>> GetKeySelector()
        => x => x.Code;
}
