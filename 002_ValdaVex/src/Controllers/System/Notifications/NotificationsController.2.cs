/*
 * Serves the notification bell with the latest protocol rows, capped by a count and optionally
 * filtered by a minimum priority. Access requires view permission on home.notifications. The
 * repository does the selection, and the controller only forwards the query values and serializes
 * the list.
 */
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Notifications;

/// <summary>
/// Notifications API — HCM-B-002-A.
/// Returns recent BeasProtokoll rows for the notification bell icon.
/// </summary>
[Route("api/system/Notifications")]
[Tags("Notifications")]
[RequirePermission("home.notifications", AccessLevel.View)]
public class NotificationsController : BaseODataController
{
    private readonly IBeasProtokollsRepository _service;

    public NotificationsController(IBeasProtokollsRepository service)
    {
        _service = service;
    }

    /// <summary>
    /// GET /api/system/Notifications/recent?top=50&minPriority=2
    /// Returns the most recent notification-worthy protocol rows.
    /// </summary>
    [HttpGet("recent")]
    [ProducesResponseType(typeof(IEnumerable<BeasProtokollDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetRecent(
        [FromQuery] int top = 50,
        [FromQuery] int? minPriority = null,
        CancellationToken cancellationToken = default)
    {
        // When absent, top defaults to 50 and minPriority to null. Both are passed to the
        // repository as received, along with the request's cancellation token.
        List<BeasProtokollDto> result = await _service.GetRecentAsync(top, minPriority, cancellationToken);
        // The list is returned as a JsonResult using the shared RenrizaJsonOptions.PascalCase
        // settings instead of the default output formatter.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
