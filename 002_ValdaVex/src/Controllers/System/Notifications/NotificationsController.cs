/*
 * Returns recent protocol entries to callers who hold read access to home.notifications. Query
 * parameters go straight to the repository, and its result is serialized with the PascalCase JSON
 * options.
 */
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.Permission;

namespace ValdaVex.Controllers.System.Notifications
{
    /// <summary>
    /// Read access to the most recent protocol entries (notifications).
    /// </summary>
    [Route("api/system/Notifications")]
    [Tags("Notifications")]
    [RequirePermission("home.notifications", AccessLevel.Read)]
    public class NotificationsController : BaseODataController{
        private readonly IBeasProtokollsRepository service;

        public NotificationsController(IBeasProtokollsRepository service)
        {
            this.service = service;
        }
        /// <summary>
        /// Without query parameters, top is 50 and minPriority is null. Both are handed unchanged
        /// to GetRecentAsync along with the request's cancellation token.
        /// </summary>
        [HttpGet("recent")]
        [ProducesResponseType(typeof(IEnumerable<BeasProtokollDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> GetRecent([FromQuery] int top = 50, [FromQuery] int? minPriority = null,
            CancellationToken cancellationToken = default)
        {
            var result = await service.GetRecentAsync(top, minPriority, cancellationToken);
            // The JsonResult uses RenrizaJsonOptions.PascalCase instead of the framework's default
            // serializer settings.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

    }
}
