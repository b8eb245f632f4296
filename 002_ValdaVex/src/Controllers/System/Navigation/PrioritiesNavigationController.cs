/*
 * Hooks priorities into BaseNavigationController<PriorityDto> under the priorities route, with the
 * repository rows as the source and PriorityId as the string key.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.Priority;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by Priority key.
/// </summary>
[ApiController]
[Route("api/system/navigation/priorities")]
[Tags("Navigation")]
public class PrioritiesNavigationController : BaseNavigationController<PriorityDto>
{
    private readonly IPrioritiesRepository prioritiesService;

    public PrioritiesNavigationController(IPrioritiesRepository prioritiesService)
    {
        this.prioritiesService = prioritiesService;
    }

    protected override IQueryable<PriorityDto> GetQuery() => prioritiesService.Get();

    /// <summary>
    /// PriorityId is read as the key from each PriorityDto in the query built by GetQuery.
    /// </summary>
    protected override global::System.Linq.Expressions.Expression<Func<PriorityDto, string>> GetKeySelector() => x => x.PriorityId;
}
