using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for item routings within an item.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/item-routing/{itemCode}")]
    [Tags("Navigation")]
    public class ItemRoutingsNavigationController : ControllerBase
    {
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
        /// Gets the position ID of the first item routing.
        /// </summary>
        /// <param name="itemCode">The item code.</param>
        /// <returns>The position ID of the first item routing.</returns>
        [HttpGet("first")]
        [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
        [ProducesResponseType(404)]
        public ActionResult<NavigationPositionResponse> GetFirst([FromRoute] string itemCode)
        {
            // The cast to int? makes FirstOrDefault return null when the item has no routings.
            // That keeps a real position 0 distinct from an empty result.
            var firstPositionId = itemRoutingsRepository.Get()
                .Where(x => x.ItemCode == itemCode)
                .OrderBy(x => x.PositionId)
                .Select(x => (int?)x.PositionId)
                .FirstOrDefault();

            // An unknown item code and an item with no routings both produce null, so both end in
            // the 404 below.
            if (firstPositionId.HasValue)
            {
                return Ok(new NavigationPositionResponse(firstPositionId.Value));
            }

            return NotFound();
        }

        /// <summary>
        /// Gets the position ID of the last item routing.
        /// </summary>
        /// <param name="itemCode">The item code.</param>
        /// <returns>The position ID of the last item routing.</returns>
        [HttpGet("last")]
        [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
        [ProducesResponseType(404)]
        public ActionResult<NavigationPositionResponse> GetLast([FromRoute] string itemCode)
        {
            // This is the GetFirst query with the order reversed. For an item with a single
            // routing, first and last return the same position.
            var lastPositionId = itemRoutingsRepository.Get()
                .Where(x => x.ItemCode == itemCode)
                .OrderByDescending(x => x.PositionId)
                .Select(x => (int?)x.PositionId)
                .FirstOrDefault();

            if (lastPositionId.HasValue)
            {
                return Ok(new NavigationPositionResponse(lastPositionId.Value));
            }

            return NotFound();
        }

        /// <summary>
        /// Gets the position ID of the previous item routing.
        /// </summary>
        /// <param name="itemCode">The item code.</param>
        /// <param name="positionId">The current position ID.</param>
        /// <returns>The position ID of the previous item routing.</returns>
        [HttpGet("previous/{positionId:int}")]
        [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
        [ProducesResponseType(404)]
        public ActionResult<NavigationPositionResponse> GetPrevious([FromRoute] string itemCode, [FromRoute] int positionId)
        {
            // The strict less-than excludes the current position, and positionId need not exist.
            // With positions 10, 20 and 30, a request for 25 returns 20, and a request for 10
            // returns 404.
            var previousPositionId = itemRoutingsRepository.Get()
                .Where(x => x.ItemCode == itemCode && x.PositionId < positionId)
                .OrderByDescending(x => x.PositionId)
                .Select(x => (int?)x.PositionId)
                .FirstOrDefault();

            if (previousPositionId.HasValue)
            {
                return Ok(new NavigationPositionResponse(previousPositionId.Value));
            }

            return NotFound();
        }

        /// <summary>
        /// Gets the position ID of the next item routing.
        /// </summary>
        /// <param name="itemCode">The item code.</param>
        /// <param name="positionId">The current position ID.</param>
        /// <returns>The position ID of the next item routing.</returns>
        [HttpGet("next/{positionId:int}")]
        [ProducesResponseType(typeof(NavigationPositionResponse), 200)]
        [ProducesResponseType(404)]
        public ActionResult<NavigationPositionResponse> GetNext([FromRoute] string itemCode, [FromRoute] int positionId)
        {
            // This mirrors GetPrevious. With positions 10, 20 and 30, a request for 20 returns 30,
            // and a request for 30 returns 404, marking the end of the routing.
            var nextPositionId = itemRoutingsRepository.Get()
                .Where(x => x.ItemCode == itemCode && x.PositionId > positionId)
                .OrderBy(x => x.PositionId)
                .Select(x => (int?)x.PositionId)
                .FirstOrDefault();

            if (nextPositionId.HasValue)
            {
                return Ok(new NavigationPositionResponse(nextPositionId.Value));
            }

            return NotFound();
        }
    }
}
