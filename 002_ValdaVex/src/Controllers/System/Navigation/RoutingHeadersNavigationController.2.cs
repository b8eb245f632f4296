/*
 * Exposes routing headers through the navigation base controller at
 * api/system/navigation/routing-headers, reading them from the repository and keying each by its
 * ItemCode string.
 */
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing routing headers resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/routing-headers")]
[Tags("Navigation")]
public class RoutingHeadersNavigationController : BaseNavigationController<RoutingHeaderDto>
{
    private readonly IRoutingHeadersRepository routingHeadersService;
    
    public RoutingHeadersNavigationController(IRoutingHeadersRepository routingHeadersService)
    {
        this.routingHeadersService = routingHeadersService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<RoutingHeaderDto> GetQuery()
    {
        return routingHeadersService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<RoutingHeaderDto, string>> GetKeySelector()
    {
        // ItemCode alone forms the key, so headers with the same ItemCode share one key value;
        // unlike the inspection plan key, no second part is joined on.
        return x => x.ItemCode;
    }
}
