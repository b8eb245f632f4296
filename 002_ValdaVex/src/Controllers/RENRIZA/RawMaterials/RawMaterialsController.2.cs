/*
 * Provides read, create, update and delete endpoints for raw material master data keyed by a
 * string Code, forwarding each request to the raw materials repository. Reads need Read level on
 * raw-materials, and the write actions carry a Write-level attribute. The write actions pass the
 * current user from GetCurrentUser, and a successful POST answers 201 pointing at the keyed GET.
 * DELETE alone also lists a 409 response.
 */
namespace ValdaVex.Controllers.RENRIZA.RawMaterials
{
    using ValdaVex.Others.Authorization;
    using ValdaVex.Others.Controllers;
    using BeasBusiness.Models.Item.RawMaterial;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Controller for managing Raw Material master data
    /// </summary>
    [Route("api/renriza/RawMaterials")]
    [Tags("Raw Materials")]
    [RequirePermission("raw-materials", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class RawMaterialsController : BaseODataController
    {
        private readonly IRawMaterialsRepository rawMaterialsService;

        public RawMaterialsController(IRawMaterialsRepository rawMaterialsService)
        {
            this.rawMaterialsService = rawMaterialsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<RawMaterialDto>), 200)]
        public ActionResult<IQueryable<RawMaterialDto>> Get()
        {
            // The repository query is returned unmaterialized and is enumerated as the response is
            // written.
            return Ok(this.rawMaterialsService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(RawMaterialDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<RawMaterialDto>> Get([FromRoute] string key)
        {
            var entity = await this.rawMaterialsService.GetByKeyAsync(key);
            // A null result becomes the shared not-found response, labelled "Raw Material" with
            // Code set to the requested key.
            if (entity == null)
                return this.RENRIZANotFound("Raw Material", ("Code", key));
            return Ok(entity);
        }

        [HttpPost]
        [RequirePermission("raw-materials", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(typeof(RawMaterialDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<RawMaterialDto>> Post([FromBody] RawMaterialDto dto)
        {
            var user = this.GetCurrentUser();
            var created = await this.rawMaterialsService.CreateAsync(dto, user);
            // created.Code, taken from CreateAsync's result rather than from dto, fills the key
            // route value of the Location link to the keyed Get.
            return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("raw-materials", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(typeof(RawMaterialDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<RawMaterialDto>> Put(
            [FromRoute] string key,
            [FromBody] RawMaterialDto dto)
        {
            var user = this.GetCurrentUser();
            // The route key and the body go to UpdateAsync unchanged; the action does not check
            // them against each other.
            var updated = await this.rawMaterialsService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("raw-materials", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // This action returns 204 once DeleteAsync completes and builds no 404 or 409 itself.
            await this.rawMaterialsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
