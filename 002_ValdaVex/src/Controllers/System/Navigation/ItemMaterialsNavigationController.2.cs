using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for item materials
/// </summary>
[ApiController]
[Route("api/system/navigation/item-materials/{itemCode}")]
[Tags("Navigation")]
public class ItemMaterialsNavigationController : ControllerBase
{
    /// <summary>
    /// Every action queries this repository through the same Get() call and always filters by
    /// ItemCode before it orders by PositionId.
    /// </summary>
    private readonly IItemMaterialsRepository itemMaterialsRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemMaterialsNavigationController"/> class.
    /// </summary>
    /// <param name="itemMaterialsRepository">The item materials repository.</param>
    public ItemMaterialsNavigationController(IItemMaterialsRepository itemMaterialsRepository)
    {
        this.itemMaterialsRepository = itemMaterialsRepository;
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
        // Positions are scoped to the route's item code, so an unknown item and an item with no
        // material positions both end in 404. The cast to int? is what lets an empty result come
        // back as null rather than 0, since 0 could be a real position.
        var firstPositionId = this.itemMaterialsRepository.Get()
            .Where(x => x.ItemCode == itemCode)
            .OrderBy(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        // A null here means no position exists for this item code.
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
        // Descending order with FirstOrDefault picks the highest position ID, for example 40 out
        // of 10, 20 and 40.
        var lastPositionId = this.itemMaterialsRepository.Get()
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
        // The current position need not exist. With positions 10, 20 and 40, a request for 30
        // returns 20, and a request for 10 or lower finds nothing and gives 404.
        var previousPositionId = this.itemMaterialsRepository.Get()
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
        // The comparison is strict, so the current position is never returned. With positions 10,
        // 20 and 40, a request for 20 gives 40, and a request for 40 or higher gives 404.
        var nextPositionId = this.itemMaterialsRepository.Get()
            .Where(x => x.ItemCode == itemCode && x.PositionId > positionId)
            .OrderBy(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        // Reaching the end of the list is reported as 404 rather than wrapping around to the first
        // position.
        if (nextPositionId.HasValue)
        {
            return this.Ok(new NavigationPositionResponse(nextPositionId.Value));
        }

        return this.NotFound();
    }
}
