/*
 * Starts and stops a downtime on a resource under the same route prefix as the CRUD controller for
 * downtimes. Each action reads the caller's UserCode claim, falling back to "System", and passes
 * the route key and body fields to the downtime repository. The repository's result is written
 * with RenrizaJsonOptions.PascalCase instead of the default serializer settings. Both actions
 * require Full on "resources" through the class-level attribute.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceDowntimes
{
    /// <summary>Inicio y parada de incidencias de recursos — compat RENRIZA: start/stop</summary>
    /// <remarks>Requires <b>Resources</b> permission (Full).</remarks>
    [ApiController]
    [Route("api/renriza/ResourceDowntimes")]
    [Tags("Resource Downtimes")]
    [RequirePermission("resources", AccessLevel.Full)]
    public class ResourceDowntimeStatusController : ControllerBase
    {
        /// <summary>
        /// Shared by both actions. It is set once in the constructor and never reassigned.
        /// </summary>
        private readonly IResourceDowntimesRepository resourceDowntimesService;

        public ResourceDowntimeStatusController(IResourceDowntimesRepository resourceDowntimesService)
        {
            this.resourceDowntimesService = resourceDowntimesService;
        }

        /// <summary>Inicia una incidencia para un recurso.</summary>
        [HttpPost("{keyResourceCode}/start")]
        [ProducesResponseType(typeof(ResourceDowntimeDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Start([FromRoute] string keyResourceCode, [FromBody] StartInterruptionRequest request)
        {
            // A caller without a UserCode claim is recorded as "System" rather than failing.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // PlannedInternalNumber and ForceNew stay null when the body omits them, and they are
            // passed on as null. This method never builds a 400 or 409 itself; it only returns the
            // repository result.
            var result = await resourceDowntimesService.StartAsync(
                keyResourceCode,
                request.ReasonId,
                request.ReasonInfo,
                request.PersonnelId,
                request.PlannedInternalNumber,
                request.ForceNew,
                userCode);
            // Serialized with PascalCase options instead of the default policy so the body keeps
            // RENRIZA casing.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Detiene una incidencia de un recurso.</summary>
        [HttpPost("{keyResourceCode}/stop")]
        [ProducesResponseType(typeof(ResourceDowntimeDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Stop([FromRoute] string keyResourceCode, [FromBody] StopInterruptionRequest request)
        {
            // The stop body is used the same way as the start body.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await resourceDowntimesService.StopAsync(
                keyResourceCode,
                request.PersonnelEndId,
                request.ReasonInfo,
                request.InternalNumber,
                userCode);
            // This uses the same PascalCase options as Start, so both actions return bodies with
            // the same casing.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }

    /// <summary>Body del endpoint POST /ResourceDowntimes/{keyResourceCode}/start.</summary>
    public record StartInterruptionRequest(
        string ReasonId,
        string? ReasonInfo,
        string PersonnelId,
        int? PlannedInternalNumber = null,
        bool? ForceNew = null);
}
