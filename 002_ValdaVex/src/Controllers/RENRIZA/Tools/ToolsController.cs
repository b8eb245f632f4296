/*
 * Serves tool master data under api/renriza/Tools through two controllers that share one route
 * prefix and one IToolsRepository. ToolsController offers the OData list, a by-key read, create,
 * update and delete. Reading it needs View on any of eight permissions, and each write action adds
 * an Edit-level attribute for tools. ToolUsageController adds only the {key}/usage lookup, asks
 * for View on tools alone, and writes its result with RenrizaJsonOptions.PascalCase. Create and
 * update pass the current user code from the base controller to the repository; delete passes only
 * the key.
 */
using ValdaVex.Infrastructure.Authorization;
using Permission = BeasBusiness.Models.Permission;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Tools;

/// <summary>
/// Provides tool master-data CRUD + usage-in-processes lookup.
/// Read is gated by any tools-family permission; write is gated by
/// the <c>tools</c> permission.
/// </summary>
[Route("api/renriza/Tools")]
[Tags("Tools")]
[RequirePermissionAny(
    Permission.AccessLevel.View,
    "tools",
    "routing-headers",
    "items",
    "work-orders",
    "work-order-positions",
    "internal-maintenance",
    "external-maintenance",
    "qc-templates")]
public class ToolsController(IToolsRepository toolsRepository) : BaseODataController
{
    /// <summary>
    /// Returns an OData IQueryable of tools.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.Tool.ToolDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<BeasBusiness.Models.Tool.ToolDto>> Get()
    {
        // The IQueryable is wrapped in Ok without being enumerated, so rows are read only when the
        // response is serialized.
        return Ok(toolsRepository.Get());
    }

    /// <summary>
    /// Gets a specific tool by its primary key.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_WKZ")]
    [ProducesResponseType(typeof(BeasBusiness.Models.Tool.ToolDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.Tool.ToolDto>> Get([FromRoute] string key)
    {
        var tool = await toolsRepository.GetByKeyAsync(key);
        // A null lookup becomes the base controller's not-found response with the "TOOL" label and
        // the requested key; any other result is returned with 200.
        if (tool == null)
        {
            return RENRIZANotFound("TOOL", key);
        }

        return Ok(tool);
    }

    /// <summary>
    /// Creates a new tool.
    /// </summary>
    [HttpPost]
    [RequirePermission("tools", Permission.AccessLevel.Edit)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Tool.ToolDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<BeasBusiness.Models.Tool.ToolDto>> Post([FromBody] BeasBusiness.Models.Tool.ToolDto dto)
    {
        // The Location header is built from the Get action with route value key taken from the
        // saved result's Code, so it reflects what the repository stored rather than what the
        // client sent.
        var result = await toolsRepository.CreateAsync(dto, GetCurrentUser());
        return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
    }

    /// <summary>
    /// Updates an existing tool.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("tools", Permission.AccessLevel.Edit)]
    [OptimisticConcurrency("BEAS_WKZ")]
    [ProducesResponseType(typeof(BeasBusiness.Models.Tool.ToolDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.Tool.ToolDto>> Put(
        [FromRoute] string key,
        [FromBody] BeasBusiness.Models.Tool.ToolDto dto)
    {
        // The route key and the body are passed separately, so the repository receives both; this
        // action does not compare them, and it returns whatever UpdateAsync yields with 200.
        var result = await toolsRepository.UpdateAsync(key, dto, GetCurrentUser());
        return Ok(result);
    }

    /// <summary>
    /// Deletes a tool.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("tools", Permission.AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Only the key is passed; no user is recorded at this layer, and success is an empty 204.
        await toolsRepository.DeleteAsync(key);
        return NoContent();
    }
}

/// <summary>Custom (non-OData) sub-routes for tools — tool-usage lookup.</summary>
[ApiController]
[Route("api/renriza/Tools")]
[Tags("Tools")]
[RequirePermission("tools", Permission.AccessLevel.View)]
public class ToolUsageController : ControllerBase
{
    /// <summary>
    /// ToolUsageController injects the same repository through a constructor into a readonly field,
    /// instead of the primary-constructor style ToolsController uses.
    /// </summary>
    private readonly IToolsRepository toolsRepository;

    public ToolUsageController(IToolsRepository toolsRepository)
    {
        this.toolsRepository = toolsRepository;
    }

    /// <summary>
    /// Returns every routing-node position that references the selected tool.
    /// </summary>
    [HttpGet("{key}/usage")]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Tool.ToolUsageEntryDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<BeasBusiness.Models.Tool.ToolUsageEntryDto>>> GetUsage([FromRoute] string key)
    {
        // The usage list goes out through JsonResult with the PascalCase options, not through the
        // OData pipeline that ToolsController's actions use.
        var usage = await toolsRepository.GetUsageAsync(key);
        return new JsonResult(usage, RenrizaJsonOptions.PascalCase);
    }
}
