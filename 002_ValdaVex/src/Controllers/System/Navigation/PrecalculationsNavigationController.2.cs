/*
 * Binds precalculations to the int-keyed form of the navigation base controller. The repository
 * supplies the query, Id is the key, and ParseKey turns a string key into an int with int.Parse.
 */
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing precalculations resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/precalculations")]
[Tags("Navigation")]
public class PrecalculationsNavigationController : BaseNavigationController<PrecalculationDto, int>
{
    private readonly IPrecalculationsRepository precalculationsService;
    
    public PrecalculationsNavigationController(IPrecalculationsRepository precalculationsService)
    {
        this.precalculationsService = precalculationsService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<PrecalculationDto> GetQuery()
    {
        return precalculationsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<PrecalculationDto, int>> GetKeySelector()
    {
        // ParseKey("42") yields 42, the same type and value as an Id of 42; "abc" throws
        // FormatException and "3000000000" throws OverflowException.
        return x => x.Id;
    }

    /// <inheritdoc />
    protected override int ParseKey(string key) => int.Parse(key);
}
