/*
 * Stores small per-user JSON values under a fixed set of allowed keys, always for the caller from
 * GetCurrentUser. Every action checks the key against AllowedKeys first, so an unknown key gets
 * 400 before any repository call. GET returns the stored entry or 204. PUT checks the body and
 * upserts it with a version, and DELETE clears the entry and returns 204.
 */
using BeasBusiness.Models.UserState;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace ValdaVex.Controllers.System.UserStates
{
    /// <summary>
    /// Cross-device server storage for per-user UI state. Designed to replace RENRIZA-side
    /// LocalStorage without changing the JSON semantics — callers store the same JSON
    /// they used to push into localStorage; the server is just a durable copy.
    ///
    /// V1 is intentionally minimal: only keys known to the client are accepted (whitelist
    /// below). Adding a new key is a code change — keeps the surface predictable and
    /// avoids accidentally turning this into a generic dumping ground for big JSON blobs.
    ///
    /// Conflict resolution is last-write-wins by callers; concurrent writes from two
    /// devices are okay because each key is tiny and the worst case is one UPSERT.
    /// </summary>
    [Route("api/system/UserState")]
    [Tags("User State")]
    public class UserStatesController : BaseODataController
    {
        /// <summary>
        /// Hard cap on ValueJson length. The largest legit consumer today is the recent
        /// items list (bounded at ~10 entries × a few hundred bytes); 256 KB is over an
        /// order of magnitude of headroom. If a future state needs more, add a NEW key
        /// with its own DTO and validator rather than raising this.
        /// </summary>
        private const int MaxValueJsonBytes = 256 * 1024;
        /// <summary>
        /// Shared by all three actions; each call passes the current user and the key.
        /// </summary>
        private readonly IUserStatesRepository service;

        /// <summary>
        /// Keys the server will accept. The RENRIZA-side client uses the same well-known
        /// names. Each future migration adds to this list deliberately — never accept
        /// an arbitrary key from the wire.
        /// </summary>
        private static readonly HashSet<string> AllowedKeys = new(StringComparer.OrdinalIgnoreCase)
        {
            "recent-items",
            "preferences:beta-features"
        };

        /// <summary>
        /// AllowedKeys is static and built once, so every controller instance checks against the
        /// same set.
        /// </summary>
        public UserStatesController(IUserStatesRepository service)
        {
            this.service = service;
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(UserStateDto), 200)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> GetByKey(string key)
        {
            // The match ignores case, so "Recent-Items" passes. The key is still forwarded to the
            // repository with the casing it arrived with, not normalized to the listed form.
            if (!AllowedKeys.Contains(key))
                return BadRequest(new { error = $"Unknown state key '{key}'." });

            var user = GetCurrentUser();
            // The lookup is scoped to the caller, so the same key for another user is never read
            // here.
            var result = await service.GetByUserAndKeyAsync(user, key);

            // 204 (not 404) because "no state yet" is the to-be-expected first-time
            // state. Callers fall back to LocalStorage / hardcoded default.
            if (result == null)
                return NoContent();

            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        [HttpPut("{key}")]
        [ProducesResponseType(typeof(UserStateDto), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> PutByKey(string key, [FromBody] UserStateDto dto)
        {
            // The key is checked before the body, so an unknown key reports the key error even
            // when the body is missing.
            if (!AllowedKeys.Contains(key))
                return BadRequest(new { error = $"Unknown state key '{key}'." });

            // Only a null ValueJson is rejected here. An empty or whitespace string is accepted
            // and stored, unlike ConfigJson in the home-config controller.
            if (dto == null || dto.ValueJson == null)
                return BadRequest(new { error = "ValueJson is required." });

            // Guard against accidentally pushing multi-MB blobs. 256 KB is enough for
            // every state we currently store with comfortable headroom.
            if (Encoding.UTF8.GetByteCount(dto.ValueJson) > MaxValueJsonBytes)
                return BadRequest(new { error = $"ValueJson exceeds {MaxValueJsonBytes} bytes." });

            // A Version of zero or below becomes 1, and a positive value is kept; for example 0 →
            // 1, 4 → 4.
            var version = dto.Version > 0 ? dto.Version : 1;
            // The user is resolved here rather than earlier, because validation failures return
            // before it is needed.
            var result = await service.UpsertAsync(GetCurrentUser(), key, dto.ValueJson, version);
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Clears the stored state by key.
        /// </summary>
        [HttpDelete("{key}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> DeleteByKey(string key)
        {
            if (!AllowedKeys.Contains(key))
                return BadRequest(new { error = $"Unknown state key '{key}'." });

            // Returns 204 once the repository call completes; the same key check as GET and PUT
            // runs first.
            await service.DeleteByUserAndKeyAsync(GetCurrentUser(), key);
            return NoContent();
        }
    }
}
