/*
 * Makes scrap reasons reachable through the navigation base controller at
 * api/system/navigation/reason-for-scraps. The repository query is the source and ScrapId is the
 * string key.
 */
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing reason for scraps resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/reason-for-scraps")]
[Tags("Navigation")]
public class ReasonForScrapsNavigationController : BaseNavigationController<ReasonForScrapDto>
{
    private readonly IReasonForScrapsRepository reasonForScrapsService;
    
    /// <summary>
    /// The repository arrives by constructor injection and is stored once in a readonly field; this
    /// class adds no other state.
    /// </summary>
    public ReasonForScrapsNavigationController(IReasonForScrapsRepository reasonForScrapsService)
    {
        this.reasonForScrapsService = reasonForScrapsService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<ReasonForScrapDto> GetQuery()
    {
        return reasonForScrapsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<ReasonForScrapDto, string>> GetKeySelector()
    {
        return x => x.ScrapId;
    }
}
