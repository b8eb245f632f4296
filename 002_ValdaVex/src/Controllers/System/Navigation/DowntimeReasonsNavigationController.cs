/*
 * Plugs downtime reasons into BaseNavigationController<DowntimeReasonDto> by overriding its two
 * hooks: the source query and the string key selector.
 */
using BeasBusiness.Models.DowntimeReason;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/downtime-reasons")]
[Tags("Navigation")]
public class DowntimeReasonsNavigationController : BaseNavigationController<DowntimeReasonDto>
{
    private readonly IDowntimeReasonsRepository downtimeReasonsService;

    public DowntimeReasonsNavigationController(IDowntimeReasonsRepository downtimeReasonsService)
    {
        this.downtimeReasonsService = downtimeReasonsService;
    }

    protected override IQueryable<DowntimeReasonDto> GetQuery() => downtimeReasonsService.Get();

    /// <summary>
    /// Returned as an expression tree rather than a delegate, so the selector can be composed into
    /// the IQueryable query.
    /// </summary>
    protected override Expression<Func<DowntimeReasonDto, string>> GetKeySelector() => x => x.ReasonId;
}
