/*
 * Exposes downtime reasons over HTTP. Reads return the repository's query as-is or filtered to one
 * ReasonId. Create, update and delete need write access to "interruption-reasons" and hand off to
 * the repository's async methods, passing the caller's "UserCode" claim, or "System", as the
 * author.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.DowntimeReason;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.DowntimeReasons
{
    // API Controller for downtime reasons
    [Route("api/renriza/DowntimeReasons")]
    [Tags("Downtime Reasons")]
    public class DowntimeReasonsController : BaseODataController
    {
        private readonly IDowntimeReasonsRepository downtimeReasonsService;

        public DowntimeReasonsController(IDowntimeReasonsRepository downtimeReasonsService)
        {
            this.downtimeReasonsService = downtimeReasonsService;
        }

        // GET: api/renriza/DowntimeReasons
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<DowntimeReasonDto>), 200)]
        public ActionResult<IQueryable<DowntimeReasonDto>> Get()
        {
            // The query is handed back unenumerated, so it runs only when the response is
            // serialized.
            return Ok(downtimeReasonsService.Get());
        }

        // GET: api/renriza/DowntimeReasons/{key}
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(DowntimeReasonDto), 200)]
        [ProducesResponseType(404)]
        public ActionResult<DowntimeReasonDto> Get([FromRoute] string key)
        {
            var allItems = downtimeReasonsService.Get();
            // AsNoTracking keeps this read-only lookup out of change tracking. FirstOrDefault
            // yields null when no ReasonId equals the route key.
            var item = allItems.AsNoTracking()
                .Where(x => x.ReasonId == key)
                .FirstOrDefault();
            if (item == null)
            {
                // For a request to DowntimeReasons/X1 with no match, this answers with
                // RENRIZANotFound("INTERRUPTION_REASON", "X1") from the base controller.
                return RENRIZANotFound("INTERRUPTION_REASON", key);
            }
            return Ok(item);
        }

        // POST: api/renriza/DowntimeReasons
        [HttpPost]
        [RequirePermission("interruption-reasons", AccessLevel.Write)]
        [ProducesResponseType(typeof(DowntimeReasonDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<DowntimeReasonDto>> Post([FromBody] DowntimeReasonDto dto)
        {
            // The "UserCode" claim is recorded as the author of the change; when it is missing,
            // "System" is recorded instead.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var created = await downtimeReasonsService.CreateAsync(dto, userCode);
            // The route value for the Location header comes from the ReasonId of the object the
            // repository returned, not from the incoming dto.
            return CreatedAtAction(nameof(Get), new { key = created.ReasonId }, created);
        }

        // PUT: api/renriza/DowntimeReasons/{key}
        [HttpPut("{key}")]
        [RequirePermission("interruption-reasons", AccessLevel.Write)]
        [ProducesResponseType(typeof(DowntimeReasonDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<DowntimeReasonDto>> Put([FromRoute] string key, [FromBody] DowntimeReasonDto dto)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // The route key, not any id inside the body, tells the repository which record to
            // update.
            var updated = await downtimeReasonsService.UpdateAsync(key, dto, userCode);
            return Ok(updated);
        }

        // DELETE: api/renriza/DowntimeReasons/{key}
        [HttpDelete("{key}")]
        [RequirePermission("interruption-reasons", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete(
            [FromRoute] string key)
        {
            
            // No result is inspected here, so 204 is returned whenever DeleteAsync completes
            // without throwing.
            await downtimeReasonsService.DeleteAsync(key);
            return NoContent();
        }


    }
}
