/*
 * Exposes routing headers over HTTP under api/renriza/RoutingHeaders and passes every request
 * straight to the injected routing-headers repository. Reads need the class-level Read permission
 * on routing-headers, and the create, update and delete actions also declare Write. Single-record
 * routes use the ItemCode string as their key. A successful create returns a Location that points
 * back at the keyed Get action.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.RoutingHeaders;

[Route("api/renriza/RoutingHeaders")]
[Tags("Routing Headers")]
[RequirePermission("routing-headers", AccessLevel.Read)]
public class RoutingHeadersController : BaseODataController
{
    /// <summary>
    /// Injected through the constructor, this repository is the only dependency. Every action
    /// delegates to it, and the controller keeps no other state.
    /// </summary>
    private readonly IRoutingHeadersRepository routingHeadersService;

    public RoutingHeadersController(IRoutingHeadersRepository routingHeadersService)
    {
        this.routingHeadersService = routingHeadersService;
    }

    /// <summary>
    /// OData-compatible flat query over routing headers.
    /// </summary>
    /// <returns>Routing Headers</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<RoutingHeaderDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<RoutingHeaderDto>> Get()
    {
        // The query is passed to Ok without being enumerated here, so it runs when the response is
        // serialised.
        return Ok(routingHeadersService.Get());
    }

    /// <summary>
    /// Returns one routing header by its ItemCode key.
    /// </summary>
    /// <returns>Routing Header</returns>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(RoutingHeaderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<RoutingHeaderDto>> Get([FromRoute] string key)
    {
        var dto = await routingHeadersService.GetByKeyAsync(key);
        // A null from the repository becomes a not-found result that names the entity and the
        // ItemCode value that was requested.
        if (dto == null)
            return RENRIZANotFound("Routing Header", ("ItemCode", key));
        return Ok(dto);
    }

    /// <summary>
    /// Creates a new routing header.
    /// </summary>
    /// <returns>Routing Header</returns>
    [HttpPost]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(typeof(RoutingHeaderDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<RoutingHeaderDto>> Post([FromBody] RoutingHeaderDto dto)
    {
        // The current user is passed to the repository together with the body, so the create call
        // knows who made the change.
        var currentUser = GetCurrentUser();
        var result = await routingHeadersService.CreateAsync(dto, currentUser);
        // The route value name key matches the keyed Get overload. For example, a created header
        // with ItemCode A100 yields a Location ending in RoutingHeaders/A100.
        return CreatedAtAction(nameof(Get), new { key = result.ItemCode }, result);
    }

    /// <summary>
    /// Updates an existing routing header.
    /// </summary>
    /// <returns>Routing Header</returns>
    [HttpPut("{key}")]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(typeof(RoutingHeaderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<RoutingHeaderDto>> Put([FromRoute] string key, [FromBody] RoutingHeaderDto dto)
    {
        var currentUser = GetCurrentUser();
        var result = await routingHeadersService.UpdateAsync(key, dto, currentUser);
        // There is no null check here: whatever UpdateAsync returns is wrapped in Ok, so a missing
        // key is handled only by the repository call.
        return Ok(result);
    }

    /// <summary>
    /// Deletes a routing header.
    /// </summary>
    /// <returns>No Content</returns>
    [HttpDelete("{key}")]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The 204 is sent only after DeleteAsync completes; if it throws, that exception leaves
        // this action instead.
        await routingHeadersService.DeleteAsync(key);
        return NoContent();
    }
}
