/*
 * Stores per-user grid layout state under a string key that is passed in the query string. Get
 * exposes the whole repository query, and the by-key routes read, upsert or delete one entry. A
 * separate route removes every entry for a given user code. Reads and upserts answer with
 * PascalCase JSON, and deletes answer with 204.
 */
using BeasBusiness.Models.UserGridState;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.UserGridStates
{
    /// <summary>
    /// Per-user grid view-model blob: column layout + pinTop/pinBottom row-id arrays.
    /// Key is the hashed <c>gridId</c> (e.g. <c>"g_3a91f2"</c>).
    ///
    /// Routes take the key as a query param (<c>?key=g_xxx</c>) rather than path
    /// params, so the grid id can be passed unmodified into the URL.
    /// </summary>
    [Route("api/system/UserGridStates")]
    [Tags("User Grid States")]
    public class UserGridStatesController : BaseODataController
    {
        private readonly IUserGridStatesRepository userGridStatesService;

        public UserGridStatesController(IUserGridStatesRepository userGridStatesService)
        {
            this.userGridStatesService = userGridStatesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<UserGridStateDto>), 200)]
        public ActionResult<IQueryable<UserGridStateDto>> Get()
        {
            // Returns the repository query unenumerated, without a filter added here.
            return Ok(userGridStatesService.Get());
        }

        /// <summary>
        /// Returns the caller's stored layout for the given gridId.
        /// </summary>
        [HttpGet("by-key")]
        [ProducesResponseType(typeof(UserGridStateDto), 200)]
        public async Task<ActionResult> GetByKey([FromQuery] string key)
        {
            // The repository result is serialized as is with status 200. There is no
            // empty-response branch here, unlike the home-config and user-state controllers.
            var result = await userGridStatesService.GetByKeyAsync(key);
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Upsert one row.
        /// </summary>
        [HttpPut("by-key")]
        [ProducesResponseType(typeof(UserGridStateDto), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Put([FromQuery] string key, [FromBody] UserGridStateDto dto)
        {
            // The row to write comes entirely from the body DTO, and the repository decides
            // between insert and update.
            var result = await userGridStatesService.UpsertAsync(dto);
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Remove one row.
        /// </summary>
        [HttpDelete("by-key")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromQuery] string key)
        {
            // Returns 204 once the repository call completes without throwing.
            await userGridStatesService.DeleteAsync(key);
            return NoContent();
        }

        /// <summary>
        /// "Reset every grid" — removes all rows for the given SAP user.
        /// </summary>
        [HttpDelete("user/{userCode}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> DeleteAllForUser([FromRoute] string userCode)
        {
            // The user code comes from the route, not from the caller's identity. All grid states
            // stored for that code are removed in one call.
            await userGridStatesService.DeleteAllForUserAsync(userCode);
            return NoContent();
        }
    }
}
