/*
 * Keeps one home-page layout per user. The user is always resolved through GetCurrentUser, so
 * callers never name a user. GET returns the saved config, or 204 when none exists. PUT checks the
 * JSON text and upserts it with a version, and DELETE removes the row.
 */
using BeasBusiness.Models.UserHomeConfig;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace ValdaVex.Controllers.System.UserHomeConfigs
{
    /// <summary>
    /// Per-user Home page layout. Stores the entire <c>HomeConfigData</c> JSON object as one
    /// row per SAP user.
    /// </summary>
    [Route("api/system/UserHomeConfigs")]
    [Tags("User Home Configs")]
    public class UserHomeConfigsController : BaseODataController
    {
        /// <summary>
        /// Hard cap on ConfigJson length; rejects anything that smells like a
        /// misrouted blob.
        /// </summary>
        private const int MaxConfigJsonBytes = 256 * 1024;
        private readonly IUserHomeConfigsRepository service;

        public UserHomeConfigsController(IUserHomeConfigsRepository service)
        {
            this.service = service;
        }

        [HttpGet("current")]
        [ProducesResponseType(typeof(UserHomeConfigDto), 200)]
        [ProducesResponseType(204)]
        public async Task<ActionResult> GetCurrent()
        {
            // The user is resolved on each request, so one caller cannot read another user's row
            // through this route.
            var user = GetCurrentUser();
            var result = await service.GetByUserAsync(user);

            // No saved config: caller falls back to its defaults.
            if (result == null)
                return NoContent();

            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        [HttpPut("current")]
        [ProducesResponseType(typeof(UserHomeConfigDto), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> PutCurrent([FromBody] UserHomeConfigDto dto)
        {
            var user = GetCurrentUser();
            // A null body, or ConfigJson that is empty or whitespace, is rejected before the
            // repository is touched. The text is not parsed as JSON here.
            if (dto == null || string.IsNullOrWhiteSpace(dto.ConfigJson))
                return BadRequest(new { error = "ConfigJson is required." });

            // The limit counts UTF-8 bytes, not characters: 256 × 1024 = 262144. So 131072
            // two-byte characters such as "é" pass, and one more character is rejected.
            if (Encoding.UTF8.GetByteCount(dto.ConfigJson) > MaxConfigJsonBytes)
                return BadRequest(new { error = $"ConfigJson exceeds {MaxConfigJsonBytes} bytes." });

            // A Version of zero or below becomes 1; for example 0 → 1, −5 → 1, 3 stays 3.
            var version = dto.Version > 0 ? dto.Version : 1;
            var result = await service.UpsertAsync(user, dto.ConfigJson, version);
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Resets the caller's stored layout. Caller falls back to its defaults.
        /// </summary>
        [HttpDelete("current")]
        [ProducesResponseType(204)]
        public async Task<ActionResult> DeleteCurrent()
        {
            var user = GetCurrentUser();
            // Returns 204 once the delete completes, and later GETs then answer 204 as well.
            await service.DeleteByUserAsync(user);
            return NoContent();
        }
    }
}
