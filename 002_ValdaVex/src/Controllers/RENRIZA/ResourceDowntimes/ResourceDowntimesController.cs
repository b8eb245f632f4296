/*
 * Provides list, read, create, update and delete for resource downtimes, keyed by resource code
 * plus internal number. The class attribute gives read access to holders of read-only permission
 * on either "resources" or "tools". Each write endpoint adds full control on either domain, then
 * checks the one domain that the record's resource type calls for. Put and Delete load the stored
 * record first, so the check follows the stored type and not only what the client sends.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceDowntimes
{
    /// <summary>
    /// Interrupções de recurso. Aceita ser aberto em dois domínios: pela tela de
    /// recursos comuns (permissão {@code resources}) e pela tela de ferramentas
    /// ({@code tools}). Como o recurso do registro determina o módulo, o controle
    /// de acesso de escrita é feito por ação, na comparação do tipo do recurso.
    /// </summary>
    [Route("api/renriza/ResourceDowntimes")]
    [Tags("Resource Downtimes")]
    [RequirePermissionAny(AccessLevel.ReadOnly, "resources", "tools")]
    public class ResourceDowntimesController : BaseODataController
    {
        /// <summary>
        /// Matched case-insensitively, so any casing of "tool" routes the check to the tools
        /// domain.
        /// </summary>
        private const string ToolResourceType = "tool";

        /// <summary>
        /// Injected repository; every endpoint goes through it and the controller keeps no other
        /// state.
        /// </summary>
        private readonly IResourceDowntimesRepository resourceDowntimesService;

        public ResourceDowntimesController(IResourceDowntimesRepository resourceDowntimesService)
        {
            this.resourceDowntimesService = resourceDowntimesService;
        }

        /// <summary>Retorna a lista de interrupções</summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceDowntimeDto>), (int)HttpStatusCode.OK)]
        public ActionResult<IQueryable<ResourceDowntimeDto>> Get()
        {
            // The repository's IQueryable is handed to Ok without being enumerated here.
            return Ok(resourceDowntimesService.Get());
        }

        /// <summary>Retorna uma interrupção por chave composta (recurso + número interno)</summary>
        [HttpGet("{keyResourceCode}/{keyInternalNumber}")]
        [ProducesResponseType(typeof(ResourceDowntimeDto), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<ActionResult<ResourceDowntimeDto>> GetByKey([FromRoute] string keyResourceCode, [FromRoute] int keyInternalNumber)
        {
            // Both key parts are needed: the same resource code can have several downtimes told
            // apart by internal number.
            var result = await resourceDowntimesService.GetByKeyAsync(keyResourceCode, keyInternalNumber);
            if (result == null)
            {
                // The not-found body carries the entity tag "INTERRUPTION" and both key parts.
                return RENRIZANotFound("INTERRUPTION", keyResourceCode, keyInternalNumber);
            }
            return Ok(result);
        }

        /// <summary>Cria uma nova interrupção</summary>
        [HttpPost]
        [RequirePermissionAny(AccessLevel.FullControl, "resources", "tools")]
        [ProducesResponseType(typeof(ResourceDowntimeDto), (int)HttpStatusCode.Created)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<ResourceDowntimeDto>> Post([FromBody] ResourceDowntimeDto dto)
        {
            // Uma interrupção de ferramenta exige a permissão de ferramentas: quem só
            // gerencia recursos comuns não abre interrupção sobre uma ferramenta.
            if (!CanWriteDowntimeOf(dto.ResourceType))
            {
                // For example, a body with ResourceType "tool" from a user who has full control on
                // "resources" only ends here.
                return RENRIZAForbidden();
            }

            // A request without a "UserCode" claim is stored as done by "System".
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var created = await resourceDowntimesService.CreateAsync(dto, userCode);
            // The Location route values come from the created record, not the request, so the URL
            // holds whatever code and number the repository returned.
            return CreatedAtAction(nameof(GetByKey), new { keyResourceCode = created.ResourceCode, keyInternalNumber = created.InternalNumber }, created);
        }

        /// <summary>Atualiza uma interrupção por chave composta</summary>
        [HttpPut("{keyResourceCode}/{keyInternalNumber}")]
        [RequirePermissionAny(AccessLevel.FullControl, "resources", "tools")]
        [ProducesResponseType(typeof(ResourceDowntimeDto), (int)HttpStatusCode.OK)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceDowntimeDto>> Put([FromRoute] string keyResourceCode, [FromRoute] int keyInternalNumber, [FromBody] ResourceDowntimeDto dto)
        {
            // Confere pelo tipo do recurso gravado e, havendo mudança, do novo recurso.
            var existing = await resourceDowntimesService.GetByKeyAsync(keyResourceCode, keyInternalNumber);
            // When the stored record exists, both the stored type and the target type must be
            // writable. For example, stored "tool" with body "resource" needs full control on both
            // tools and resources. A null body type falls back to the stored type. When nothing is
            // found the check is skipped and UpdateAsync handles the missing record.
            if (existing != null && (!CanWriteDowntimeOf(existing.ResourceType) || !CanWriteDowntimeOf(dto.ResourceType ?? existing.ResourceType)))
            {
                return RENRIZAForbidden();
            }

            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // Route keys pick the record; the body is not used to locate it.
            var updated = await resourceDowntimesService.UpdateAsync(keyResourceCode, keyInternalNumber, dto, userCode);
            return Ok(updated);
        }

        /// <summary>Exclui uma interrupção por chave composta</summary>
        [HttpDelete("{keyResourceCode}/{keyInternalNumber}")]
        [RequirePermissionAny(AccessLevel.FullControl, "resources", "tools")]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string keyResourceCode, [FromRoute] int keyInternalNumber)
        {
            var existing = await resourceDowntimesService.GetByKeyAsync(keyResourceCode, keyInternalNumber);
            // Only the stored type matters for deletion. A missing record skips the check and is
            // left to DeleteAsync.
            if (existing != null && !CanWriteDowntimeOf(existing.ResourceType))
            {
                return RENRIZAForbidden();
            }

            // Returns 204 whenever DeleteAsync completes without throwing.
            await resourceDowntimesService.DeleteAsync(keyResourceCode, keyInternalNumber);
            return NoContent();
        }

        /// <summary>
        /// A interrupção é do tipo ferramenta? Decide por qual permissão o usuário
        /// precisa para alterá-la: {@code tools} ou {@code resources}.
        /// </summary>
        private bool CanWriteDowntimeOf(string? resourceType)
        {
            // Null or any type other than "tool" resolves to "resources".
            var domain = string.Equals(resourceType, ToolResourceType, global::System.StringComparison.OrdinalIgnoreCase)
                ? "tools"
                : "resources";
            // Uses the base controller's full-control check for the chosen domain name.
            return HasFullControl(domain);
        }
    }
}
