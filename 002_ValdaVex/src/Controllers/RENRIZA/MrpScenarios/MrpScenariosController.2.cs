/*
 * Provides read and write access to MRP scenarios identified by an integer Id, delegating every
 * action to an injected IMrpScenariosRepository. Reads need MrpScenarios Read permission, and the
 * mutating actions add a Write attribute. Unlike the Code-keyed controllers here, it neither
 * fetches nor passes a current user on create, update or delete.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.RENRIZA.MrpScenarios
{
    /// <summary>
    /// The permission for every action comes from the MrpScenarios module, which the MRP detail,
    /// order and result controllers also use.
    /// </summary>
    [Route("api/renriza/MrpScenarios")]
    [Tags("MRP Scenarios")]
    [RequirePermission(AppModules.MrpScenarios, AccessLevel.Read)]
    public class MrpScenariosController : BaseODataController
    {
        private readonly IMrpScenariosRepository mrpScenariosService;

        public MrpScenariosController(IMrpScenariosRepository mrpScenariosService)
        {
            this.mrpScenariosService = mrpScenariosService;
        }

        // GET /api/renriza/MrpScenarios?$top=50&$orderby=Id desc
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MrpScenarioDto>), 200)]
        public ActionResult<IQueryable<MrpScenarioDto>> Get()
        {
            return Ok(mrpScenariosService.Get());
        }

        // GET /api/renriza/MrpScenarios/{key}
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(MrpScenarioDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MrpScenarioDto>> Get([FromRoute] int key)
        {
            var item = await mrpScenariosService.GetByKeyAsync(key);
            // A null result is reported with the Id converted to text, so key 42 gives the pair
            // ("Id", "42").
            if (item == null)
                return RENRIZANotFound("MRP Scenario", ("Id", key.ToString()));
            return Ok(item);
        }

        // POST /api/renriza/MrpScenarios
        [HttpPost]
        [RequirePermission(AppModules.MrpScenarios, AccessLevel.Write)]
        [ProducesResponseType(typeof(MrpScenarioDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<MrpScenarioDto>> Post([FromBody] MrpScenarioDto dto)
        {
            var executed = await mrpScenariosService.CreateAsync(dto);
            // The Location route uses the returned DTO's Id under the name key, matching the
            // parameter of the keyed Get.
            return CreatedAtAction(nameof(Get), new { key = executed.Id }, executed);
        }

        // PUT /api/renriza/MrpScenarios/{key}
        [HttpPut("{key}")]
        [RequirePermission(AppModules.MrpScenarios, AccessLevel.Write)]
        [ProducesResponseType(typeof(MrpScenarioDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MrpScenarioDto>> Put([FromRoute] int key, [FromBody] MrpScenarioDto dto)
        {
            var updated = await mrpScenariosService.UpdateAsync(key, dto);
            // Whatever UpdateAsync returns becomes the 200 body; this method has no not-found
            // branch of its own.
            return Ok(updated);
        }

        // DELETE /api/renriza/MrpScenarios/{key}
        [HttpDelete("{key}")]
        [RequirePermission(AppModules.MrpScenarios, AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            // Only the integer key reaches the repository; after the call completes without
            // throwing, the response is 204.
            await mrpScenariosService.DeleteAsync(key);
            return NoContent();
        }
    }
}
