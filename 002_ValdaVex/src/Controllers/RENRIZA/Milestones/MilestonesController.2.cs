/*
 * Exposes Milestone records over HTTP, keyed by their string Code, by forwarding each request to
 * an injected IMilestonesRepository. The collection GET hands back the repository's queryable, and
 * the keyed GET turns a null lookup into the shared not-found result. Create and update pass the
 * current user from the base controller along with the DTO, while delete passes only the key. The
 * mutating actions carry a Write permission attribute on top of the class-level Read one.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.RENRIZA.Milestones
{
    /// <summary>
    /// Controller for Milestone master data, keyed by Code.
    ///
    /// Auth: read endpoints require `AccessLevel.Read` on `milestones`;
    /// mutations require `AccessLevel.Write`.
    /// </summary>
    [Route("api/renriza/Milestones")]
    [Tags("Milestones")]
    [RequirePermission(AppModules.Milestones, AccessLevel.Read)]
    public class MilestonesController : BaseODataController
    {
        /// <summary>
        /// Set once by the constructor and used by every action; the controller holds no other
        /// state.
        /// </summary>
        private readonly IMilestonesRepository milestonesService;

        public MilestonesController(IMilestonesRepository milestonesService)
        {
            this.milestonesService = milestonesService;
        }

        // GET /api/renriza/Milestones
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MilestoneDto>), 200)]
        public ActionResult<IQueryable<MilestoneDto>> Get()
        {
            // The queryable is returned without being enumerated here, so rows are read only when
            // the response is written.
            return Ok(milestonesService.Get());
        }

        // GET /api/renriza/Milestones/{key}
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(MilestoneDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MilestoneDto>> Get([FromRoute] string key)
        {
            var item = await milestonesService.GetByKeyAsync(key);
            // A null lookup becomes the shared not-found helper with the entity label and the key
            // pair; for example, GET .../Milestones/M1 with no match yields
            // RENRIZANotFound("Milestone", ("Code", "M1")).
            if (item == null)
                return RENRIZANotFound("Milestone", ("Code", key));
            return Ok(item);
        }

        // POST /api/renriza/Milestones
        [HttpPost]
        [RequirePermission(AppModules.Milestones, AccessLevel.Write)]
        [ProducesResponseType(typeof(MilestoneDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<MilestoneDto>> Post([FromBody] MilestoneDto dto)
        {
            var user = GetCurrentUser();
            var created = await milestonesService.CreateAsync(dto, user);
            // The route value name key must match the parameter of the keyed Get so that link
            // generation picks that overload; its value comes from the returned DTO's Code, not
            // from the request body.
            return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
        }

        // PUT /api/renriza/Milestones/{key}
        [HttpPut("{key}")]
        [RequirePermission(AppModules.Milestones, AccessLevel.Write)]
        [ProducesResponseType(typeof(MilestoneDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MilestoneDto>> Put([FromRoute] string key, [FromBody] MilestoneDto dto)
        {
            var user = GetCurrentUser();
            // The route key and the body DTO are passed separately and are not compared in this
            // method.
            var updated = await milestonesService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        // DELETE /api/renriza/Milestones/{key}
        // Returns 204 on success, 404 if not found.
        [HttpDelete("{key}")]
        [RequirePermission(AppModules.Milestones, AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // The outcome of the repository call is not inspected; once it completes without
            // throwing, the response is 204.
            await milestonesService.DeleteAsync(key);
            return NoContent();
        }
    }
}
