using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for item routings
/// </summary>
[ApiController]
[Route("api/system/navigation/item-routing/{itemCode}")]
[Tags("Navigation")]
public class ItemRoutingsNavigationController : ControllerBase
{
    /// <summary>
    /// Each action reads this repository and filters by ItemCode, so positions of different items
    /// are never mixed.
    /// </summary>
    private readonly IItemRoutingsRepository itemRoutingsRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemRoutingsNavigationController"/> class.
    /// </summary>
    /// <param name="itemRoutingsRepository">The item routings repository.</param>
    public ItemRoutingsNavigationController(IItemRoutingsRepository itemRoutingsRepository)
    {
        this.itemRoutingsRepository = itemRoutingsRepository;
    }

    /// <summary>
    /// Gets the first position ID.
    /// </summary>
    /// <param name="itemCode">The item code for scoping.</param>
    /// <returns>The first position ID.</returns>
    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationPositionResponse> GetFirst([FromRoute] string itemCode)
    {
        // Only routing positions of the route's item code are searched. The cast to int? keeps an
        // empty result as null, so it is not confused with a real position 0.
        var firstPositionId = this.itemRoutingsRepository.Get()
            .Where(x => x.ItemCode == itemCode)
            .OrderBy(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        // A null here means the item has no routing positions, which is answered with 404.
        if (firstPositionId.HasValue)
        {
            return this.Ok(new NavigationPositionResponse(firstPositionId.Value));
        }

        return this.NotFound();
    }

    /// <summary>
    /// Gets the last position ID.
    /// </summary>
    /// <param name="itemCode">The item code for scoping.</param>
    /// <returns>The last position ID.</returns>
    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationPositionResponse> GetLast([FromRoute] string itemCode)
    {
        // Descending order with the first row gives the highest position ID, for example 30 out of
        // 10, 20 and 30.
        var lastPositionId = this.itemRoutingsRepository.Get()
            .Where(x => x.ItemCode == itemCode)
            .OrderByDescending(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        if (lastPositionId.HasValue)
        {
            return this.Ok(new NavigationPositionResponse(lastPositionId.Value));
        }

        return this.NotFound();
    }

    /// <summary>
    /// Gets the previous position ID.
    /// </summary>
    /// <param name="itemCode">The item code for scoping.</param>
    /// <param name="positionId">The current position ID.</param>
    /// <returns>The previous position ID.</returns>
    [HttpGet("previous/{positionId:int}")]
    [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationPositionResponse> GetPrevious([FromRoute] string itemCode, [FromRoute] int positionId)
    {
        // The current position does not have to exist. With positions 10, 20 and 30, a request for
        // 25 gives 20, and a request for 10 or lower gives 404.
        var previousPositionId = this.itemRoutingsRepository.Get()
            .Where(x => x.ItemCode == itemCode && x.PositionId < positionId)
            .OrderByDescending(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        if (previousPositionId.HasValue)
        {
            return this.Ok(new NavigationPositionResponse(previousPositionId.Value));
        }

        return this.NotFound();
    }

    /// <summary>
    /// Gets the next position ID.
    /// </summary>
    /// <param name="itemCode">The item code for scoping.</param>
    /// <param name="positionId">The current position ID.</param>
    /// <returns>The next position ID.</returns>
    [HttpGet("next/{positionId:int}")]
    [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
    [ProducesResponseType(404)]
    public ActionResult<NavigationPositionResponse> GetNext([FromRoute] string itemCode, [FromRoute] int positionId)
    {
        // The comparison is strict, so the current position is skipped. With positions 10, 20 and
        // 30, a request for 20 gives 30, and a request for 30 or higher gives 404.
        var nextPositionId = this.itemRoutingsRepository.Get()
            .Where(x => x.ItemCode == itemCode && x.PositionId > positionId)
            .OrderBy(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        // At the last position the answer is 404 rather than a wrap back to the first one.
        if (nextPositionId.HasValue)
        {
            return this.Ok(new NavigationPositionResponse(nextPositionId.Value));
        }

        return this.NotFound();
    }
}
