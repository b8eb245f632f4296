/*
 * Binds the generic navigation base to reason-for-scrap rows. Rows come from the reason-for-scraps
 * repository and are ordered and compared by ScrapId rather than a Code column.
 */
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Ausschuss (reason-for-scrap) — prev/next
/// traversal of the scrap list, keyed by ScrapId.
/// </summary>
[ApiController]
[Route("api/system/navigation/reason-for-scraps")]
[Tags("Navigation")]
public class ReasonForScrapsNavigationController : BaseNavigationController<ReasonForScrapDto>
{
    private readonly IReasonForScrapsRepository reasonForScrapsService;

    public ReasonForScrapsNavigationController(IReasonForScrapsRepository reasonForScrapsService)
    {
        this.reasonForScrapsService = reasonForScrapsService;
    }

    /// <summary>
    /// Returns the repository query with no filter, so every scrap reason it yields is navigable.
    /// </summary>
    protected override IQueryable<ReasonForScrapDto> GetQuery()
        => reasonForScrapsService.Get();

    /// <summary>
    /// Kept as an expression so it stays composable with the IQueryable from GetQuery.
    /// </summary>
    protected override Expression<Func<ReasonForScrapDto, string>> GetKeySelector()
        => x => x.ScrapId;
}
