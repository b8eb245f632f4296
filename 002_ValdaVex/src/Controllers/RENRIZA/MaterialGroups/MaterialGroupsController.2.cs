/*
 * Exposes material groups under api/renriza/MaterialGroups, delegating each action to an injected
 * repository and keying records by a string Code. Read access to "material-groups" is required
 * throughout, and the write actions also declare Write access. Create and update pass the current
 * user to the repository. The string key reaches the repository and the 404 detail unchanged, with
 * no trimming or case handling here.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.HttpResults;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Item.MaterialGroup;

namespace ValdaVex.Controllers.RENRIZA.MaterialGroups
{
    [Route("api/renriza/MaterialGroups")]
    [Tags("Material Groups")]
    [RequirePermission("material-groups", AccessLevel.Read)]
    public class MaterialGroupsController : BaseODataController
    {
        /// <summary>
        /// Repository that supplies the list queryable and performs keyed lookups and writes.
        /// </summary>
        private readonly IMaterialGroupsRepository materialGroupsService;

        public MaterialGroupsController(IMaterialGroupsRepository materialGroupsService)
        {
            this.materialGroupsService = materialGroupsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MaterialGroupDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<MaterialGroupDto>> Get()
        {
            // The queryable is returned unenumerated, so reading happens after the action returns.
            return Ok(materialGroupsService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(MaterialGroupDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<MaterialGroupDto>> Get([FromRoute] string key)
        {
            var result = await materialGroupsService.GetByKeyAsync(key);
            // Because the key is already a string, it is used as the 404 detail value directly;
            // key "RAW" gives ("Code", "RAW").
            if (result == null)
                return RENRIZANotFound("Material Group", ("Code", key));
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("material-groups", AccessLevel.Write)]
        [ProducesResponseType(typeof(MaterialGroupDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<MaterialGroupDto>> Post([FromBody] MaterialGroupDto dto)
        {
            var currentUser = GetCurrentUser();
            var result = await materialGroupsService.CreateAsync(dto, currentUser);
            // The Location header is built from the Code on the created group that the repository
            // returns.
            return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
        }

        [HttpPut("{key}")]
        [RequirePermission("material-groups", AccessLevel.Write)]
        [ProducesResponseType(typeof(MaterialGroupDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<MaterialGroupDto>> Put([FromRoute] string key, [FromBody] MaterialGroupDto dto)
        {
            var currentUser = GetCurrentUser();
            // The route key is passed separately from the DTO, and this body returns only 200 with
            // the repository's result.
            var result = await materialGroupsService.UpdateAsync(key, dto, currentUser);
            return Ok(result);
        }

        [HttpDelete("{key}")]
        [RequirePermission("material-groups", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // The declared 409 is not raised in this body; the action returns 204 once DeleteAsync
            // completes.
            await materialGroupsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
