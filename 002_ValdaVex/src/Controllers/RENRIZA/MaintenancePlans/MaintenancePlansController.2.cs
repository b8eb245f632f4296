/*
 * Exposes maintenance plans as a single read-only collection gated by View on the resources
 * permission. The repository's query is returned unchanged, with no key lookup.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MaintenancePlans
{
    /// <summary>
    /// Maintenance Plans - OData read-only.
    /// </summary>
    [Route("api/renriza/MaintenancePlans")]
    [Tags("Maintenance Plans")]
    [RequirePermission("resources", AccessLevel.View)]
    public class MaintenancePlansController : BaseODataController
    {
        private readonly IMaintenancePlansRepository maintenancePlansService;

        public MaintenancePlansController(IMaintenancePlansRepository maintenancePlansService)
        {
            this.maintenancePlansService = maintenancePlansService;
        }

        [HttpGet]
        public ActionResult<IQueryable<MaintenancePlanDto>> Get()
        {
            // The query is not run here; it executes when the response serializes it.
            IQueryable<MaintenancePlanDto> items = maintenancePlansService.Get();
            return Ok(items);
        }
    }
}
