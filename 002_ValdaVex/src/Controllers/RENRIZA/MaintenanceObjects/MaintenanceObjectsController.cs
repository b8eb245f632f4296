/*
 * Publishes the maintenance-object set as a read-only queryable endpoint under
 * api/renriza/MaintenanceObjects, gated by read access on "resources".
 */
using System.Linq;
using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Resource.MaintenanceObject;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MaintenanceObjects
{
    [Route("api/renriza/MaintenanceObjects")]
    [Tags("Maintenance Objects")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class MaintenanceObjectsController : BaseODataController
    {
        /// <summary>
        /// Injected repository; the single GET forwards to it without any transformation.
        /// </summary>
        private readonly IMaintenanceObjectsRepository maintenanceObjectsService;

        public MaintenanceObjectsController(IMaintenanceObjectsRepository maintenanceObjectsService)
        {
            this.maintenanceObjectsService = maintenanceObjectsService;
        }

        /// <summary>
        /// The queryable is returned unmaterialised inside Ok, so paging or filtering, if any, is
        /// not applied here.
        /// </summary>
        [HttpGet]
        public ActionResult<IQueryable<MaintenanceObjectDto>> Get() => Ok(maintenanceObjectsService.Get());
    }
}
