/*
 * Exposes material group surcharges under api/renriza/MaterialGroupSurcharges and guards them with
 * the same "material-groups" permission name as the material groups controller. Each surcharge is
 * identified by a three-part key of group code, schema id and entry number, which update and
 * delete read from the route in that order. There is no single-item read, so the list action is
 * the only GET, and create and update pass the current user to the repository.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.HttpResults;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Item.MaterialGroup;

namespace ValdaVex.Controllers.RENRIZA.MaterialGroups
{
    [Route("api/renriza/MaterialGroupSurcharges")]
    [Tags("Material Group Surcharges")]
    [RequirePermission("material-groups", AccessLevel.Read)]
    public class MaterialGroupSurchargesController : BaseODataController
    {
        /// <summary>
        /// Repository that handles the queryable listing and every keyed write for surcharges.
        /// </summary>
        private readonly IMaterialGroupSurchargesRepository surchargesService;

        public MaterialGroupSurchargesController(IMaterialGroupSurchargesRepository surchargesService)
        {
            this.surchargesService = surchargesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MaterialGroupSurchargeDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<MaterialGroupSurchargeDto>> Get()
        {
            // The queryable is passed on unenumerated, so reading happens after the action
            // returns.
            return Ok(surchargesService.Get());
        }

        [HttpPost]
        [RequirePermission("material-groups", AccessLevel.Write)]
        [ProducesResponseType(typeof(MaterialGroupSurchargeDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<MaterialGroupSurchargeDto>> Post([FromBody] MaterialGroupSurchargeDto dto)
        {
            var currentUser = GetCurrentUser();
            var result = await surchargesService.CreateAsync(dto, currentUser);
            // This overload takes only an action name and a value, so no route values are sent and
            // the Location header points at the list endpoint rather than at the new entry.
            return CreatedAtAction(nameof(Get), result);
        }

        [HttpPut("{groupCode}/{schemaId}/{entryNumber}")]
        [RequirePermission("material-groups", AccessLevel.Write)]
        [ProducesResponseType(typeof(MaterialGroupSurchargeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<MaterialGroupSurchargeDto>> Put([FromRoute] string groupCode, [FromRoute] string schemaId, [FromRoute] int entryNumber, [FromBody] MaterialGroupSurchargeDto dto)
        {
            var currentUser = GetCurrentUser();
            // Route segments map by position: PUT .../G1/S1/3 calls UpdateAsync("G1", "S1", 3,
            // dto, user), and this body always returns 200 with the result.
            var result = await surchargesService.UpdateAsync(groupCode, schemaId, entryNumber, dto, currentUser);
            return Ok(result);
        }

        [HttpDelete("{groupCode}/{schemaId}/{entryNumber}")]
        [RequirePermission("material-groups", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string groupCode, [FromRoute] string schemaId, [FromRoute] int entryNumber)
        {
            // Uses the same three-part key as update; delete takes no body.
            await surchargesService.DeleteAsync(groupCode, schemaId, entryNumber);
            return NoContent();
        }
    }
}
