/*
 * Serves per-user grid view records over HTTP: list them for a table, fetch one, create, update
 * and delete, each passing the caller's identity to the grid views repository. Every call except
 * delete also passes whether the caller holds full control of "grid-shared-views", so the
 * repository decides which shared views the user may see or write. Results are written as
 * PascalCase JSON through JsonResult rather than through the base controller's default serializer.
 */
using System.Collections.Generic;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.GridView;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.GridViews;

[Route("api/system/GridViews")]
[Tags("Grid Views")]
public class GridViewsController : BaseODataController
{
    private readonly IGridViewsRepository gridViewsService;

    public GridViewsController(IGridViewsRepository gridViewsService)
    {
        this.gridViewsService = gridViewsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<GridViewDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get([FromQuery] string tableId)
    {
        // tableId comes straight from the query string with no check here, so a missing parameter
        // reaches the repository as null.
        var items = await gridViewsService.ListForTableAsync(tableId, GetCurrentUser(), CanShare());
        return new JsonResult(items, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("by-id")]
    [ProducesResponseType(typeof(GridViewDto), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetById([FromQuery] string id)
    {
        var item = await gridViewsService.GetByIdAsync(id, GetCurrentUser(), CanShare());
        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [ProducesResponseType(typeof(GridViewDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    public async Task<ActionResult> Post([FromBody] GridViewWriteDto body)
    {
        var created = await gridViewsService.CreateAsync(body, GetCurrentUser(), CanShare());
        return new JsonResult(created, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("by-id")]
    [ProducesResponseType(typeof(GridViewDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put([FromQuery] string id, [FromBody] GridViewWriteDto body)
    {
        var updated = await gridViewsService.UpdateAsync(id, body, GetCurrentUser(), CanShare());
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-id")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromQuery] string id)
    {
        // Delete passes no sharing flag, so any rule on who may remove a view rests on the
        // repository and the user id alone.
        await gridViewsService.DeleteAsync(id, GetCurrentUser());
        return NoContent();
    }

    /// <summary>
    /// Worked out from the request's User on each call; the same flag goes to list, get, create and
    /// update.
    /// </summary>
    private bool CanShare()
    {
        return User.HasFullControl("grid-shared-views");
    }
}
