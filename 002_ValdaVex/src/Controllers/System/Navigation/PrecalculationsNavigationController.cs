/*
 * Configures int-keyed navigation over precalculations, pairing the repository query with Id as
 * the key and a ParseKey that converts request text to an int.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.Precalculation;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by Precalculation key.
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

    protected override IQueryable<PrecalculationDto> GetQuery() => precalculationsService.Get();

    protected override global::System.Linq.Expressions.Expression<Func<PrecalculationDto, int>> GetKeySelector() => x => x.Id;

    /// <summary>
    /// Unlike ParseKey in the QC orders controller, this accepts " 7 " or "-7"; non-numeric text
    /// raises FormatException and out-of-range text raises OverflowException.
    /// </summary>
    protected override int ParseKey(string key) => int.Parse(key);
}
