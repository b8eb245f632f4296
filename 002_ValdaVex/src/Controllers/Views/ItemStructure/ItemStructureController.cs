using BeasBusiness.Models.ItemStructure;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.ItemStructure;

/// <summary>
/// Both endpoints return the same result shape, so clients can render either tree with one view.
/// </summary>
[ApiController]
[Route("api/views/item-structure")]
[Tags("Views")]
public class ItemStructureController : ControllerBase
{
    private readonly IItemStructureRepository itemStructureService;
    private readonly ILogger<ItemStructureController> logger;

    public ItemStructureController(
        IItemStructureRepository itemStructureService,
        ILogger<ItemStructureController> logger)
    {
        this.itemStructureService = itemStructureService;
        this.logger = logger;
    }

    /// <summary>
    /// Multi-level BOM explosion. Returns the full production structure tree for a given item code.
    /// </summary>
    /// <param name="itemCode">The root item code to explode.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <response code="200">Returns the item structure with all levels and nodes.</response>
    /// <response code="400">ItemCode is required.</response>
    [HttpGet("{itemCode}")]
    [ProducesResponseType(typeof(ItemStructureResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ItemStructureResultDto>> GetItemStructure(
        string itemCode,
        CancellationToken cancellationToken)
    {
        // Route binding can still supply whitespace, so it is rejected here before any query runs.
        if (string.IsNullOrWhiteSpace(itemCode))
            return BadRequest("ItemCode is required.");

        // Returns the full multi-level tree for the root item; the repository builds all levels in
        // one call.
        var result = await itemStructureService.GetItemStructureAsync(itemCode, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Downward/reverse BOM explosion. Returns where-used structure for a component material code.
    /// </summary>
    /// <param name="materialCode">The component material code to look up usage for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <response code="200">Returns the where-used structure.</response>
    /// <response code="400">MaterialCode is required.</response>
    [HttpGet("{materialCode}/where-used")]
    [ProducesResponseType(typeof(ItemStructureResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ItemStructureResultDto>> GetWhereUsed(
        string materialCode,
        CancellationToken cancellationToken)
    {
        // Same guard as the structure lookup: whitespace-only codes get 400 instead of an empty
        // where-used result.
        if (string.IsNullOrWhiteSpace(materialCode))
            return BadRequest("MaterialCode is required.");

        // Walks upward from the component to every parent that consumes it, the reverse of the
        // structure explosion.
        var result = await itemStructureService.GetWhereUsedAsync(materialCode, cancellationToken);
        return Ok(result);
    }
}
