/*
 * Manages resource groups through list, key lookup, create, update, delete and reorder endpoints,
 * plus a calendar and an optimization sequence for each group. Every action forwards its route,
 * query or body values to the group repository, and most write actions also pass the caller's
 * UserCode claim, falling back to "System"; Delete passes only the key. The list, key and write
 * endpoints return through the base controller's normal results. The calendar and optimization
 * reads instead return the repository result through RenrizaJsonOptions.PascalCase. Reads use the
 * class-level Read on "resource-groups". Every write action, including the optimization update,
 * carries its own Full attribute.
 */
using ValdaVex.Others.Shared;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceGroups
{
    /// <summary>Gestión de Grupos de Recursos — compat RENRIZA: GET/POST/PUT/DELETE/Reorder + Calendar + Optimization</summary>
    [Route("api/renriza/ResourceGroups")]
    [Tags("ResourceGroups")]
    [RequirePermission("resource-groups", AccessLevel.Read)]
    public class ResourceGroupsController : BaseODataController
    {
        /// <summary>
        /// Assigned once in the constructor and shared by every action.
        /// </summary>
        private readonly IResourceGroupsRepository resourceGroupsService;

        public ResourceGroupsController(IResourceGroupsRepository resourceGroupsService)
        {
            this.resourceGroupsService = resourceGroupsService;
        }

        /// <summary>
        /// Repeated query keys named "resource" bind to the list. For example,
        /// ?resource=A&amp;resource=B gives ["A","B"]. When neither search nor resource is
        /// supplied, both values reach the repository as null.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceGroupDto>), 200)]
        public ActionResult<IQueryable<ResourceGroupDto>> GetList(
            [FromQuery] string? search = null,
            [FromQuery(Name = "resource")] List<string>? resources = null)
            => Ok(resourceGroupsService.Get(search, resources));

        /// <summary>
        /// The key is the group Code, which Post later uses to build the Location link.
        /// </summary>
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(ResourceGroupDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceGroupDto>> Get([FromRoute] string key)
        {
            // A null result is treated as not found.
            var dto = await resourceGroupsService.GetByKeyAsync(key);
            // For example, key G1 with no match gives a not-found body naming Code G1.
            return dto == null ? RENRIZANotFound("Resource Group", ("Code", key)) : Ok(dto);
        }

        /// <summary>
        /// This action requires Full, while the class-level attribute grants only Read.
        /// </summary>
        [HttpPost]
        [RequirePermission("resource-groups", AccessLevel.Full)]
        [ProducesResponseType(typeof(ResourceGroupDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<ResourceGroupDto>> Post([FromBody] ResourceGroupDto dto)
        {
            // Records "System" when the caller has no UserCode claim.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await resourceGroupsService.CreateAsync(dto, userCode);
            // The anonymous property is named key to match Get's route parameter. For example,
            // Code G1 yields a Location ending in ResourceGroups/G1.
            return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
        }

        /// <summary>
        /// The group to change is identified by the route key.
        /// </summary>
        [HttpPut("{key}")]
        [RequirePermission("resource-groups", AccessLevel.Full)]
        [ProducesResponseType(typeof(ResourceGroupDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceGroupDto>> Put([FromRoute] string key, [FromBody] ResourceGroupDto dto)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // Returned as 200 with no null check in this method.
            var result = await resourceGroupsService.UpdateAsync(key, dto, userCode);
            return Ok(result);
        }

        /// <summary>Elimina un grupo → 204.</summary>
        [HttpDelete("{key}")]
        [RequirePermission("resource-groups", AccessLevel.Full)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // Returns 204 once the awaited call completes. No user code is passed to the
            // repository.
            await resourceGroupsService.DeleteAsync(key);
            return NoContent();
        }

        /// <summary>Reordena la secuencia de grupos → 204.</summary>
        [HttpPost("reorder")]
        [RequirePermission("resource-groups", AccessLevel.Full)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Reorder([FromBody] ReorderResourceGroupsRequest request)
        {
            // The order of codes in the body list is the order passed on. An empty list is passed
            // through unchanged.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            await resourceGroupsService.ReorderAsync(request.OrderedCodes, userCode);
            return NoContent();
        }

        // ── Calendario ───────────────────────────────────────────────────────

        /// <summary>Devuelve el calendario de los recursos del grupo entre dateFrom y dateTo → respuesta JSON PascalCase directa.</summary>
        [HttpGet("{code}/Calendar")]
        [ProducesResponseType(typeof(IEnumerable<ResourceCalendarDto>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<IEnumerable<ResourceCalendarDto>>> GetCalendar(
            [FromRoute] string code,
            [FromQuery] DateTime dateFrom,
            [FromQuery] DateTime dateTo)
            => new JsonResult(await resourceGroupsService.GetCalendarAsync(code, dateFrom, dateTo), RenrizaJsonOptions.PascalCase);

        // ── Optimización/Secuencia ───────────────────────────────────────────

        /// <summary>Devuelve la optimización de los miembros del grupo → respuesta JSON PascalCase directa.</summary>
        [HttpGet("{code}/optimization")]
        [ProducesResponseType(typeof(IEnumerable<ResourceOptimizationMemberDto>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<IEnumerable<ResourceOptimizationMemberDto>>> GetOptimization([FromRoute] string code)
            => new JsonResult(await resourceGroupsService.GetOptimizationAsync(code), RenrizaJsonOptions.PascalCase);

        /// <summary>Actualiza la secuencia de optimización del grupo con la nueva lista → 204.</summary>
        [HttpPut("{code}/optimization")]
        [RequirePermission("resource-groups", AccessLevel.Full)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> UpdateOptimization([FromRoute] string code, [FromBody] UpdateOptimizationSequenceRequest request)
        {
            // Uses the same "System" fallback as the other write actions.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // The Members list goes to the repository in body order.
            await resourceGroupsService.UpdateOptimizationAsync(code, request.Members, userCode);
            return NoContent();
        }
    }

    /// <summary>Body del endpoint POST /ResourceGroups/reorder (solo códigos en orden).</summary>
    public class ReorderResourceGroupsRequest
    {
        /// <summary>
        /// Initialised to an empty list, so a body without OrderedCodes binds to an empty list and
        /// Reorder does not read null.
        /// </summary>
        public List<string> OrderedCodes { get; set; } = new();
    }

    /// <summary>Body del endpoint PUT /ResourceGroups/{code}/optimization.</summary>
    public class UpdateOptimizationSequenceRequest
    {
        /// <summary>
        /// Defaults to an empty list, so a body without Members gives UpdateOptimization an empty
        /// list rather than null.
        /// </summary>
        public List<OptimizationMemberInput> Members { get; set; } = new();
    }
}
