/*
 * Exposes item routing headers over HTTP as a list read, a read by key, and create, update and
 * delete, each handed straight to the injected routing header repository. Reading needs the
 * routing-headers Read permission set on the class, and the three writing actions add an Edit
 * requirement on top of it. Create and update pass the caller from GetCurrentUser to the
 * repository. The by-key read and the update share the same OptimisticConcurrency table argument.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.RoutingHeaders;

[Route("api/renriza/RoutingHeaders")]
[Tags("Routing Headers")]
[RequirePermission("routing-headers", AccessLevel.Read)]
public class RoutingHeadersController : BaseODataController
{
    private readonly IRoutingHeadersRepository routingHeadersService;

    public RoutingHeadersController(IRoutingHeadersRepository routingHeadersService)
    {
        this.routingHeadersService = routingHeadersService;
    }

    /// <summary>
    /// Lista todos los ruteos de los articulos
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<RoutingHeaderDto>), 200)]
    public ActionResult<IQueryable<RoutingHeaderDto>> Get()
    {
        // The IQueryable is passed to Ok without being enumerated, so the query runs only when the
        // response is produced, after this action has returned.
        return Ok(routingHeadersService.Get());
    }

    /// <summary>
    /// Obtiene ruteo de artículo por clave.
    /// </summary>
    /// <returns></returns>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_APL_HEADER")]
    [ProducesResponseType(typeof(RoutingHeaderDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<RoutingHeaderDto>> Get([FromRoute] string key)
    {
        var result = await routingHeadersService.GetByKeyAsync(key);
        // A null from the repository becomes the base class not-found result tagged ITEM_ROUTING
        // with the requested key; otherwise the DTO is returned with 200.
        return result is null ? RENRIZANotFound("ITEM_ROUTING", key) : Ok(result);
    }

    /// <summary>
    /// Crea un ruteo de artículo
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [RequirePermission("routing-headers", AccessLevel.Edit)]
    [ProducesResponseType(typeof(RoutingHeaderDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<RoutingHeaderDto>> Post([FromBody] RoutingHeaderDto dto)
    {
        var currentUser = GetCurrentUser();
        var result = await routingHeadersService.CreateAsync(dto, currentUser);
        // The route value must stay named key so it fills the {key} parameter of the by-key Get.
        // The link is built from the ItemCode of the record that CreateAsync returns.
        return CreatedAtAction("Get", new { key = result.ItemCode }, result);
    }

    /// <summary>
    /// Actualiza un ruteo de artículo.
    /// </summary>
    /// <returns></returns>
    [HttpPut("{key}")]
    [RequirePermission("routing-headers", AccessLevel.Edit)]
    [OptimisticConcurrency("BEAS_APL_HEADER")]
    [ProducesResponseType(typeof(RoutingHeaderDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<RoutingHeaderDto>> Put([FromRoute] string key, [FromBody] RoutingHeaderDto dto)
    {
        var currentUser = GetCurrentUser();
        var result = await routingHeadersService.UpdateAsync(key, dto, currentUser);
        // The controller does not check for a missing record here, so whatever UpdateAsync returns
        // is sent with 200.
        return Ok(result);
    }

    /// <summary>
    /// Elimina un ruteo de artículo.
    /// </summary>
    /// <returns></returns>
    [HttpDelete("{key}")]
    [RequirePermission("routing-headers", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await routingHeadersService.DeleteAsync(key);
        return NoContent();
    }
}
