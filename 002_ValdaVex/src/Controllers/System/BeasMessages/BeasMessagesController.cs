/*
 * Shows the signed-in user's message feed and lets that user mark one message as processed. Both
 * actions get the caller from GetCurrentUser and pass it to the injected repository, so every read
 * and write is tied to that user. The feed is sent with the shared PascalCase JSON options rather
 * than the default serializer settings. The process action requires View on home.beas-messages and
 * turns a false repository result into a not-found response.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.BeasMessages
{
    [Route("api/system/BeasMessages")]
    [Tags("Beas Messages")]
    public class BeasMessagesController : BaseODataController
    {
        private readonly IBeasMessagesRepository service;

        public BeasMessagesController(IBeasMessagesRepository service)
        {
            this.service = service;
        }

        /// <summary>
        /// Returns the notification feed for the current user.
        /// </summary>
        [HttpGet("current")]
        [ProducesResponseType(typeof(IEnumerable<BeasBusiness.Models.BeasEvent.BeasMessageDto>), 200)]
        public async Task<ActionResult> GetCurrent()
        {
            var currentUser = GetCurrentUser();
            var result = await service.GetForUserAsync(currentUser);
            return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Marks a BEAS_MESSAGES notification as processed for the current user.
        /// </summary>
        [HttpPost("{eventNumber:int}/process")]
        [RequirePermission("home.beas-messages", AccessLevel.View)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Process([FromRoute] int eventNumber, CancellationToken cancellationToken = default)
        {
            var currentUser = GetCurrentUser();
            var processed = await service.MarkProcessedAsync(eventNumber, currentUser, cancellationToken);
            // When MarkProcessedAsync returns false, the response is not found, naming
            // BEAS_MESSAGE and the event number. When it returns true, the response is 204 with no
            // body.
            if (!processed)
            {
                return RENRIZANotFound("BEAS_MESSAGE", eventNumber);
            }

            return NoContent();
        }
    }
}
