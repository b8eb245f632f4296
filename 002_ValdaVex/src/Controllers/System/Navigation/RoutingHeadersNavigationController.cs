/*
 * Binds the generic navigation base to routing headers. Rows come from the routing-headers
 * repository and are ordered and compared by ItemCode, which is the string key the navigation
 * exchanges.
 */
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Arbeitspläne — prev/next traversal of the
/// routing-header list, keyed by ItemCode.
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

    /// <summary>
    /// Returns the repository query unfiltered, so every routing header it yields takes part in
    /// navigation.
    /// </summary>
    protected override IQueryable<RoutingHeaderDto> GetQuery()
        => routingHeadersService.Get();

    /// <summary>
    /// Kept as an expression so it stays composable with the IQueryable from GetQuery.
    /// </summary>
    protected override Expression<Func<RoutingHeaderDto, string>> GetKeySelector()
        => x => x.ItemCode;
}
