/*
 * Exposes first, last, previous and next key lookup over absence types. The inherited endpoints
 * take rows from GetQuery and order and compare them by the key from GetKeySelector.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for AbsenceTypes entity
/// Provides First, Last, Previous, Next endpoints for record navigation
/// </summary>
[ApiController]
[Route("api/system/navigation/absence-types")]
[Tags("Navigation")]
public class AbsenceTypesNavigationController : BaseNavigationController<AbsenceTypeDto>
{
    private readonly IAbsenceTypesRepository _absenceTypesService;

    public AbsenceTypesNavigationController(IAbsenceTypesRepository absenceTypesService)
    {
        _absenceTypesService = absenceTypesService;
    }

    protected override IQueryable<AbsenceTypeDto> GetQuery()
    {
        return _absenceTypesService.Get();
    }

    protected override Expression<Func<AbsenceTypeDto, string>> GetKeySelector()
    {
        // The string key is compared as sent. Previous of a given id returns the largest
        // AbsenceReasonId below it, or 404 if there is none.
        return x => x.AbsenceReasonId;
    }
}
