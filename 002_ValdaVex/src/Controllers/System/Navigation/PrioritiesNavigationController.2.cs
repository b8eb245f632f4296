/*
 * Connects priorities to the navigation base controller under api/system/navigation/priorities. It
 * returns the repository's query unfiltered and uses PriorityId as the string key.
 */
using BeasBusiness.Models.Priority;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing priorities resources in the system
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
    
    /// <inheritdoc />
    protected override IQueryable<PriorityDto> GetQuery()
    {
        // No filter or ordering is added here, so whatever Get returns is the full set handed to
        // the base controller.
        return prioritiesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<PriorityDto, string>> GetKeySelector()
    {
        return x => x.PriorityId;
    }
}
