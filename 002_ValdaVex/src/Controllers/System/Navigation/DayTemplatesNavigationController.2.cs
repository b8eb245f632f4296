/*
 * Exposes first, last, previous and next lookup over day templates. The rows are read from the
 * repository as DayTemplateDto and ordered by the string TagmusterId.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for DayTemplates entity
/// Provides First, Last, Previous, Next endpoints for record navigation
/// </summary>
[ApiController]
[Route("api/system/navigation/day-templates")]
[Tags("Navigation")]
public class DayTemplatesNavigationController : BaseNavigationController<DayTemplateDto>
{
    private readonly IDayTemplatesRepository _dayTemplatesService;

    public DayTemplatesNavigationController(IDayTemplatesRepository dayTemplatesService)
    {
        _dayTemplatesService = dayTemplatesService;
    }

    protected override IQueryable<DayTemplateDto> GetQuery()
    {
        return _dayTemplatesService.Get();
    }

    protected override Expression<Func<DayTemplateDto, string>> GetKeySelector()
    {
        // Previous of a given id returns the largest TagmusterId below it. If no id is smaller,
        // the endpoint returns 404.
        return x => x.TagmusterId;
    }
}
