/*
 * Starts and stops a downtime on a resource, on the same route prefix as the downtime CRUD
 * endpoints. Each action checks write permission against the resource type in the request body. It
 * then passes the route code, the body fields and the caller's user code to the repository, and
 * returns the repository's result with the PascalCase JSON options. The class attribute admits
 * full control on either "resources" or "tools", and the per-action check narrows that to the
 * domain the type points at.
 */
using System.Net;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceDowntimes
{
    /// <summary>
    /// Acompanhamento de status de interrupções (iniciar/parar).
    /// </summary>
    [ApiController]
    [Route("api/renriza/ResourceDowntimes")]
    [Tags("Resource Downtimes")]
    [RequirePermissionAny(AccessLevel.FullControl, "resources", "tools")]
    public class ResourceDowntimeStatusController : ControllerBase
    {
        /// <summary>
        /// Compared case-insensitively with the request's ResourceType, so "Tool" and "TOOL" both
        /// select the tools domain.
        /// </summary>
        private const string ToolResourceType = "tool";

        private readonly IResourceDowntimesRepository resourceDowntimesService;

        public ResourceDowntimeStatusController(IResourceDowntimesRepository resourceDowntimesService)
        {
            this.resourceDowntimesService = resourceDowntimesService;
        }

        /// <summary>Inicia uma interrupção para um recurso</summary>
        [HttpPost("{keyResourceCode}/start")]
        [ProducesResponseType(typeof(BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDto), (int)HttpStatusCode.OK)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Start(
            [FromRoute] string keyResourceCode,
            [FromBody] StartInterruptionRequest request)
        {
            // The class attribute lets through a user with full control on "resources" only. This
            // check stops such a user from starting a downtime whose body says "tool", and returns
            // a bare 403 before the repository is called.
            if (!CanWriteDowntimeOf(request.ResourceType))
            {
                return StatusCode(403);
            }

            // A request without a "UserCode" claim is recorded as done by "System".
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // ForceNew and PlannedInternalNumber go to the repository unchanged, so any decision
            // about reusing or opening a downtime is made there.
            var result = await resourceDowntimesService.StartAsync(
                keyResourceCode,
                request.ReasonId,
                request.ReasonInfo,
                request.PersonnelId,
                request.PlannedInternalNumber,
                request.ForceNew,
                userCode,
                request.ResourceType);
            // Serialized with the shared PascalCase options instead of the controller's default
            // output formatting.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Encerra uma interrupção para um recurso</summary>
        [HttpPost("{keyResourceCode}/stop")]
        [ProducesResponseType(typeof(BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDto), (int)HttpStatusCode.OK)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Stop(
            [FromRoute] string keyResourceCode,
            [FromBody] StopInterruptionRequest request)
        {
            // Same check as in Start, here against the type sent in the stop request.
            if (!CanWriteDowntimeOf(request.ResourceType))
            {
                return StatusCode(403);
            }

            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await resourceDowntimesService.StopAsync(
                keyResourceCode,
                request.PersonnelEndId,
                request.ReasonInfo,
                request.InternalNumber,
                userCode,
                request.ResourceType);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Mesma regra dos endpoints de escrita do cabeçalho: a interrupção é do tipo
        /// ferramenta → exige a permissão de ferramentas; caso contrário, a de recursos.
        /// </summary>
        private bool CanWriteDowntimeOf(string? resourceType)
        {
            // Only the exact claim value "true" skips the domain check; any other value falls
            // through to the permission claim.
            if (User.HasClaim("IsSuperuser", "true")) return true;
            // Anything other than "tool" maps to "resources", including null: "machine" gives
            // "resources" and null gives "resources".
            var domain = string.Equals(resourceType, ToolResourceType, global::System.StringComparison.OrdinalIgnoreCase)
                ? "tools"
                : "resources";
            // Reads the per-domain claim, for example "Perm:tools"; a missing claim passes null on
            // to ParseCode.
            var claim = User.FindFirst("Perm:" + domain)?.Value;
            // The parsed level must satisfy FullControl, the same level the class attribute asks
            // for.
            return AccessLevelExtensions.ParseCode(claim).Satisfies(AccessLevel.FullControl);
        }
    }
}
