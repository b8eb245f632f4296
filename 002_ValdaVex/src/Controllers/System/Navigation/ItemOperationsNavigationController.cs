/*
 * Answers the first, last, previous and next position ids among one item's operations, with the
 * item code taken from the class route. Each action filters the repository query to that item,
 * orders by PositionId in the needed direction and takes the first id. An empty result becomes
 * 404. The class derives from ControllerBase directly, and its key is an int scoped to an item.
 */
using BeasBusiness.Models.Item.ItemOperation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/item-operations/{itemCode}")]
[Tags("Navigation")]
public class ItemOperationsNavigationController : ControllerBase
{
    private readonly IItemOperationsRepository itemOperationsRepository;

    public ItemOperationsNavigationController(IItemOperationsRepository itemOperationsRepository)
    {
        this.itemOperationsRepository = itemOperationsRepository;
    }

    [HttpGet("first")]
    [ProducesResponseType(typeof(NavigationPositionResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<NavigationPositionResponse> GetFirst([FromRoute] string itemCode)
    {
        // Projecting to int? makes FirstOrDefault return null on an empty set instead of 0. This
        // keeps a real position id of 0 distinct from "no operations".
        var firstPositionId = itemOperationsRepository.Get()
            .Where(x => x.ItemCode == itemCode)
            .OrderBy(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        if (firstPositionId.HasValue)
            return Ok(new NavigationPositionResponse(firstPositionId.Value));

        // The item code has no operations.
        return NotFound();
    }

    [HttpGet("last")]
    [ProducesResponseType(typeof(NavigationPositionResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<NavigationPositionResponse> GetLast([FromRoute] string itemCode)
    {
        // Descending order puts the highest PositionId first.
        var lastPositionId = itemOperationsRepository.Get()
            .Where(x => x.ItemCode == itemCode)
            .OrderByDescending(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        if (lastPositionId.HasValue)
            return Ok(new NavigationPositionResponse(lastPositionId.Value));

        return NotFound();
    }

    /// <summary>
    /// The :int constraint stops non-integer segments from matching this route.
    /// </summary>
    [HttpGet("previous/{positionId:int}")]
    [ProducesResponseType(typeof(NavigationPositionResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<NavigationPositionResponse> GetPrevious([FromRoute] string itemCode, [FromRoute] int positionId)
    {
        // The strict less-than excludes the given position. With positions 10, 20 and 30,
        // positionId 20 yields 10. The given position need not exist, so 25 yields 20.
        var prevPositionId = itemOperationsRepository.Get()
            .Where(x => x.ItemCode == itemCode && x.PositionId < positionId)
            .OrderByDescending(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        if (prevPositionId.HasValue)
            return Ok(new NavigationPositionResponse(prevPositionId.Value));

        // Reached when positionId is at or below the item's lowest position, or when the item has
        // no operations.
        return NotFound();
    }

    [HttpGet("next/{positionId:int}")]
    [ProducesResponseType(typeof(NavigationPositionResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<NavigationPositionResponse> GetNext([FromRoute] string itemCode, [FromRoute] int positionId)
    {
        // Mirrors previous with a strict greater-than and ascending order. With positions 10, 20
        // and 30, positionId 20 yields 30 and 30 yields nothing.
        var nextPositionId = itemOperationsRepository.Get()
            .Where(x => x.ItemCode == itemCode && x.PositionId > positionId)
            .OrderBy(x => x.PositionId)
            .Select(x => (int?)x.PositionId)
            .FirstOrDefault();

        if (nextPositionId.HasValue)
            return Ok(new NavigationPositionResponse(nextPositionId.Value));

        // Reached at or beyond the item's last position.
        return NotFound();
    }
}
