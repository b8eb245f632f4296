using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for maintenance statuses.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/maintenance-statuses")]
    [Tags("Navigation")]
    public class MaintenanceStatusesNavigationController : BaseNavigationController<MaintenanceStatusDto>
    {
        private readonly IMaintenanceStatusesRepository maintenanceStatusesService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaintenanceStatusesNavigationController"/> class.
        /// </summary>
        /// <param name="maintenanceStatusesService">The maintenance statuses repository.</param>
        public MaintenanceStatusesNavigationController(IMaintenanceStatusesRepository maintenanceStatusesService)
        {
            this.maintenanceStatusesService = maintenanceStatusesService;
        }

        /// <summary>
        /// Gets the base query for maintenance statuses.
        /// </summary>
        /// <returns>The queryable of maintenance statuses.</returns>
        protected override IQueryable<MaintenanceStatusDto> GetQuery()
        {
            // The query is unfiltered, so every maintenance status row takes part in navigation,
            // including any that other screens might hide.
            return maintenanceStatusesService.Get();
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the status ID as the key.</returns>
        protected override Expression<Func<MaintenanceStatusDto, string>> GetKeySelector()
        {
            // StatusId is a string, so the single-argument base form fits here. If the status IDs
            // are made of digits, text comparison places "10" before "9".
            return x => x.StatusId;
        }
    }
}
