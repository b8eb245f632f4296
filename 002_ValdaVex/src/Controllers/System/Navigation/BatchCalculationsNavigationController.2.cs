/*
 * Exposes first, last, previous and next lookup over batch calculations by integer Id. ParseKey
 * turns the key sent to previous and next into an int before the inherited endpoints compare
 * against it.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for BatchCalculations entity
/// </summary>
[ApiController]
[Route("api/system/navigation/batch-calculations")]
[Tags("Navigation")]
public class BatchCalculationsNavigationController : BaseNavigationController<BatchCalculationDto, int>
{
    private readonly IBatchCalculationsRepository _batchCalculationsService;

    public BatchCalculationsNavigationController(IBatchCalculationsRepository batchCalculationsService)
    {
        _batchCalculationsService = batchCalculationsService;
    }

    protected override IQueryable<BatchCalculationDto> GetQuery()
    {
        return _batchCalculationsService.Get();
    }

    protected override Expression<Func<BatchCalculationDto, int>> GetKeySelector()
    {
        return x => x.Id;
    }

    /// <summary>
    /// int.Parse throws FormatException on a non-numeric key such as "abc", so no query runs for
    /// it.
    /// </summary>
    protected override int ParseKey(string key) => int.Parse(key);
}
