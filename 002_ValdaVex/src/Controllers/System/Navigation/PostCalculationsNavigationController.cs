/*
 * Configures navigation over post calculations with an int key: GetQuery gives the rows,
 * GetKeySelector picks Id, and ParseKey turns the incoming text back into that int.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.PostCalculation;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by PostCalculation key.
/// </summary>
[ApiController]
[Route("api/system/navigation/post-calculations")]
[Tags("Navigation")]
public class PostCalculationsNavigationController : BaseNavigationController<PostCalculationDto, int>
{
    private readonly IPostCalculationsRepository postCalculationsService;

    public PostCalculationsNavigationController(IPostCalculationsRepository postCalculationsService)
    {
        this.postCalculationsService = postCalculationsService;
    }

    protected override IQueryable<PostCalculationDto> GetQuery() => postCalculationsService.Get();

    protected override global::System.Linq.Expressions.Expression<Func<PostCalculationDto, int>> GetKeySelector() => x => x.Id;

    /// <summary>
    /// int.Parse uses the current culture and allows whitespace and a sign; "12" gives 12, while
    /// "abc" throws FormatException and values outside the int range throw OverflowException.
    /// </summary>
    protected override int ParseKey(string key) => int.Parse(key);
}
