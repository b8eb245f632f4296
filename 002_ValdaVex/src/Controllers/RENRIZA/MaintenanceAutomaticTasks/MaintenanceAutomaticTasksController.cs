/*
 * Reads the status of automatic maintenance tasks, registers them and runs them, all through
 * IMaintenanceAutomaticTasksRepository. Reading needs read access to either "internal-maintenance"
 * or "external-maintenance", and register and run need write access to either one. Register and
 * run pass the caller's user code, or "System" when there is none. Every action wraps its result
 * in a JsonResult with RenrizaJsonOptions.PascalCase instead of calling Ok.
 */
namespace ValdaVex.Controllers.RENRIZA.MaintenanceAutomaticTasks
{
    using Infrastructure.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Http;
    using BeasBusiness.Models.Permission;
    using BeasBusiness.Services.Repositories.Entities;
    using BeasBusiness.Models.Maintenance.MaintenancePlan;

    [Route("api/renriza/MaintenanceAutomaticTasks")]
    [Tags("Maintenance Automatic Tasks")]
    [RequirePermissionAny(AccessLevel.Read, "internal-maintenance", "external-maintenance")]
    public class MaintenanceAutomaticTasksController : BaseODataController
    {
        private readonly IMaintenanceAutomaticTasksRepository automaticTasksService;

        public MaintenanceAutomaticTasksController(IMaintenanceAutomaticTasksRepository automaticTasksService)
        {
            this.automaticTasksService = automaticTasksService;
        }

        [HttpGet("status")]
        [ProducesResponseType(typeof(MaintenanceAutomaticTaskStatusDto), StatusCodes.Status200OK)]
        public async Task<ActionResult<MaintenanceAutomaticTaskStatusDto>> GetStatus()
        {
            var result = await automaticTasksService.GetStatusAsync();
            // JsonResult always writes JSON with the given serializer options, bypassing content
            // negotiation, so property names follow the PascalCase settings rather than the app's
            // default formatter.
            return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("register")]
        [RequirePermissionAny(AccessLevel.Write, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenanceAutomaticTaskStatusDto), StatusCodes.Status200OK)]
        public async Task<ActionResult<MaintenanceAutomaticTaskStatusDto>> Register()
        {
            // Takes the first "UserCode" claim. When the caller has no such claim, the literal
            // "System" is passed, so the repository receives the same value it would get for a
            // caller whose code really is System.
            var userId = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await automaticTasksService.RegisterAsync(userId);
            return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("run")]
        [RequirePermissionAny(AccessLevel.Write, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenanceAutomaticTaskResultDto), StatusCodes.Status200OK)]
        public async Task<ActionResult<MaintenanceAutomaticTaskResultDto>> Run()
        {
            // Same claim lookup and "System" fallback as Register; keep the two in step if the
            // claim name changes.
            var userId = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await automaticTasksService.RunAsync(userId);
            // Serialized with the same PascalCase options as the other two actions.
            return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }
    }
}
