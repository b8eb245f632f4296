/*
 * Exposes first, last, previous and next lookup over interruption reasons by string ReasonId. It
 * relies on the string-key base, so the query key needs no parsing.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for InterruptionReasons entity
/// </summary>
[ApiController]
[Route("api/system/navigation/interruption-reasons")]
[Tags("Navigation")]
public class InterruptionReasonsNavigationController : BaseNavigationController<InterruptionReasonDto>
{
    private readonly IInterruptionReasonsRepository _interruptionReasonsService;

    public InterruptionReasonsNavigationController(IInterruptionReasonsRepository interruptionReasonsService)
    {
        _interruptionReasonsService = interruptionReasonsService;
    }

    protected override IQueryable<InterruptionReasonDto> GetQuery()
    {
        return _interruptionReasonsService.Get();
    }

    protected override Expression<Func<InterruptionReasonDto, string>> GetKeySelector()
    {
        // Last orders ReasonId descending and takes the first, so it returns the largest id. An
        // empty table gives 404.
        return x => x.ReasonId;
    }
}
