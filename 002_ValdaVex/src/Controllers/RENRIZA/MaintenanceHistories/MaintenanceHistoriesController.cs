/*
 * Exposes the maintenance-history records under api/renriza/MaintenanceHistories. The base route
 * returns the repository's queryable set. Three sub-routes each take a maintenance number and an
 * optional plan id, await one repository lookup, and return the list it produces. Every action is
 * gated by one class-level read requirement naming "internal-maintenance" and
 * "external-maintenance".
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MaintenanceHistories
{
    [Route("api/renriza/MaintenanceHistories")]
    [Tags("Maintenance Histories")]
    [RequirePermissionAny(AccessLevel.Read, "internal-maintenance", "external-maintenance")]
    public class MaintenanceHistoriesController : BaseODataController
    {
        /// <summary>
        /// The repository is injected through the constructor and is the only source of data; the
        /// controller holds no other state.
        /// </summary>
        private readonly IMaintenanceHistoriesRepository maintenanceHistoriesService;

        public MaintenanceHistoriesController(IMaintenanceHistoriesRepository maintenanceHistoriesService)
        {
            this.maintenanceHistoriesService = maintenanceHistoriesService;
        }

        /// <summary>
        /// The repository's IQueryable is passed to Ok as it stands, with no filtering or
        /// materialisation in this method, so whatever query composition happens is left to the
        /// repository and the base controller.
        /// </summary>
        [HttpGet]
        public ActionResult<IQueryable<MaintenanceHistoryDto>> Get() => Ok(maintenanceHistoriesService.Get());

        // ---- Documentos de una serie. Complementan al OData. ----

        [HttpGet("service-calls")]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<MaintenanceServiceCallDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<global::System.Collections.Generic.List<MaintenanceServiceCallDto>>> GetServiceCalls(
            [FromQuery] int maintenanceNumber,
            [FromQuery] string? planId = null)
        {
            // planId defaults to null when the query string omits it, and that null goes to the
            // repository unchanged; maintenanceNumber falls back to 0 if absent or unparsable
            // under normal model binding.
            var result = await maintenanceHistoriesService.GetServiceCallsAsync(maintenanceNumber, planId);
            // Returning a JsonResult with the RenrizaJsonOptions.PascalCase settings fixes the
            // JSON shape of this response, rather than leaving it to content negotiation and the
            // app's default formatter.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("activities")]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<MaintenanceActivityDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<global::System.Collections.Generic.List<MaintenanceActivityDto>>> GetActivities(
            [FromQuery] int maintenanceNumber,
            [FromQuery] string? planId = null)
        {
            // Same binding and serialization as the service-calls route, but reads activities for
            // the series.
            var result = await maintenanceHistoriesService.GetActivitiesAsync(maintenanceNumber, planId);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("interruptions")]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<global::System.Collections.Generic.List<BeasBusiness.Models.Resource.ResourceDowntime.ResourceDowntimeDto>>> GetInterruptions(
            [FromQuery] int maintenanceNumber,
            [FromQuery] string? planId = null)
        {
            // Interruptions come back as resource-downtime DTOs rather than a maintenance-specific
            // type, serialized with the same PascalCase options.
            var result = await maintenanceHistoriesService.GetInterruptionsAsync(maintenanceNumber, planId);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
