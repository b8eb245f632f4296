/*
 * Exposes CRUD HTTP endpoints for saved grid views, passing each request to the grid-views
 * repository along with the current user's name from the base controller. Listing is scoped by a
 * table id, and single views are addressed by an id query parameter rather than a route segment.
 * Create and update also pass a share flag that is worked out from the caller's claims on every
 * request. Each non-delete result is serialized with PascalCase JSON options so property names
 * match the DTOs.
 */
using BeasBusiness.errors;
using BeasBusiness.Models.GridView;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Common.BeasExceptions;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Integration.CrossDb;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.GridViews;

[Route("api/system/GridViews")]
[Tags("Grid Views")] // Scalar sidebar grouping
public class GridViewsController : BaseODataController
{
    /// <summary>
    /// Repository that does the lookups and persistence; the controller only supplies the caller's
    /// identity and, for writes, the share flag.
    /// </summary>
    private readonly IGridViewsRepository gridViewsService;

    public GridViewsController(IGridViewsRepository gridViewsService) => this.gridViewsService = gridViewsService;

    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<GridViewDto>), 200)]
    public async Task<ActionResult> Get([FromQuery] string tableId)
    {
        // tableId is passed on unchecked, so a missing or empty value is left to the repository to
        // handle.
        var result = await gridViewsService.ListForTableAsync(tableId, GetCurrentUser());
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("by-id")]
    [ProducesResponseType(typeof(GridViewDto), 200)]
    public async Task<ActionResult> GetById([FromQuery] string id)
    {
        var result = await gridViewsService.GetByIdAsync(id, GetCurrentUser());
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [ProducesResponseType(typeof(GridViewDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    public async Task<ActionResult> Post([FromBody] GridViewWriteDto body)
    {
        // Both the user name and the share flag are evaluated before the repository call, so a
        // caller without shared-view rights still reaches CreateAsync, which then receives false.
        var result = await gridViewsService.CreateAsync(body, GetCurrentUser(), CanShare());
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("by-id")]
    [ProducesResponseType(typeof(GridViewDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromQuery] string id, [FromBody] GridViewWriteDto body)
    {
        var result = await gridViewsService.UpdateAsync(id, body, GetCurrentUser(), CanShare());
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-id")]
    [ProducesResponseType(204)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromQuery] string id)
    {
        // Deletion passes no share flag; the 204 is returned only after DeleteAsync completes, and
        // any exception it throws propagates.
        await gridViewsService.DeleteAsync(id, GetCurrentUser());
        return NoContent();
    }

    /// <summary>
    /// Whether the caller may create/edit/delete a de-personalized, admin-curated
    /// view shared by every user. Superusers always may; everyone else needs at
    /// least write access on the <c>grid-shared-views</c> permission. The flag is
    /// surfaced on the effective permissions as <c>Perm:grid-shared-views</c>.
    /// </summary>
    private bool CanShare()
    {
        // Superusers return early. Otherwise the permission claim's code is parsed and must
        // satisfy ReadWrite. A missing claim hands ParseCode a null value.
        if (User.HasClaim("IsSuperuser", "true")) return true;
        return AccessLevelExtensions.Satisfies(
            AccessLevelExtensions.ParseCode(User.FindFirst("Perm:grid-shared-views")?.Value),
            AccessLevel.ReadWrite);
    }
}
