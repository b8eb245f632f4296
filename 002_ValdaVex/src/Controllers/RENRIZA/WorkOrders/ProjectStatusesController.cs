/*
 * Exposes project statuses for reading, gated by the work-orders read-only permission on the
 * class. The list route returns the repository's queryable as is, and the keyed route awaits a
 * single lookup by string key.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.WorkOrder.ProjectStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrders
{
    [Route("api/renriza/ProjectStatuses")]
    [Tags("Work Orders")]
    [RequirePermission("work-orders", BeasBusiness.Models.Permission.AccessLevel.ReadOnly)]
    public class ProjectStatusesController : BaseODataController
    {
        /// <summary>
        /// Injected once per controller instance; both actions read through it and nothing here
        /// writes to it.
        /// </summary>
        private readonly IProjectStatusesRepository projectStatusesService;

        public ProjectStatusesController(IProjectStatusesRepository projectStatusesService)
        {
            this.projectStatusesService = projectStatusesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ProjectStatusDto>), 200)]
        public ActionResult<IQueryable<ProjectStatusDto>> Get()
        {
            // There is no await here: the queryable is returned unevaluated, so it is enumerated
            // only when the response is written.
            return Ok(projectStatusesService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(ProjectStatusDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ProjectStatusDto>> Get([FromRoute] string key)
        {
            // The key is passed through as a string; a null result becomes a RENRIZA not-found with
            // the key echoed.
            var item = await projectStatusesService.GetByKeyAsync(key);
            if (item == null)
                return RENRIZANotFound("PROJECT_STATUS", new object[] { key });
            return Ok(item);
        }
    }
}
