/*
 * Publishes maintenance objects as a single read-only collection gated by View on the resources
 * permission. The repository's query is passed straight through.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MaintenanceObjects
{
    /// <summary>
    /// Maintenance Objects - OData read-only.
    /// </summary>
    [Route("api/renriza/MaintenanceObjects")]
    [Tags("Maintenance Objects")]
    [RequirePermission("resources", AccessLevel.View)]
    public class MaintenanceObjectsController : BaseODataController
    {
        private readonly IMaintenanceObjectsRepository maintenanceObjectsService;

        public MaintenanceObjectsController(IMaintenanceObjectsRepository maintenanceObjectsService)
        {
            this.maintenanceObjectsService = maintenanceObjectsService;
        }

        [HttpGet]
        public ActionResult<IQueryable<MaintenanceObjectDto>> Get()
        {
            // The query is not executed here; it runs when the response serializes it. This
            // controller offers no lookup of a single object by key.
            IQueryable<MaintenanceObjectDto> items = maintenanceObjectsService.Get();
            return Ok(items);
        }
    }
}
