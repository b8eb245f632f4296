/*
 * Read-only OData endpoints for time type groups under api/renriza/TimeTypeGroups, gated by View
 * on calculation-schemas. One action returns the whole repository query; the other looks up a
 * single group by string key and turns a null result into the base controller's not-found
 * response.
 */
using ValdaVex.Infrastructure.Authorization;
using Permission = BeasBusiness.Models.Permission;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;

namespace ValdaVex.Controllers.RENRIZA.TimeTypeGroups
{
    /// <summary>
    /// Provides API endpoints for managing the time type groups in the system.
    /// </summary>
    [Route("api/renriza/TimeTypeGroups")]
    [Tags("Time Type Groups")]
    [RequirePermission("calculation-schemas", Permission.AccessLevel.View)]
    public class TimeTypeGroupsController(ITimeTypeGroupsRepository timeTypeGroupsService) : BaseODataController
    {
        // GET: api/TimeTypeGroups
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.TimeTypeGroup.TimeTypeGroupDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BeasBusiness.Models.TimeTypeGroup.TimeTypeGroupDto>> Get()
        {
            // The repository's IQueryable is handed back without being enumerated here, so rows
            // are read only when the response is written.
            return Ok(timeTypeGroupsService.Get());
        }

        // GET: api/TimeTypeGroups/{key}
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(BeasBusiness.Models.TimeTypeGroup.TimeTypeGroupDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<BeasBusiness.Models.TimeTypeGroup.TimeTypeGroupDto>> Get([FromRoute] string key)
        {
            var typeTimeGroup = await timeTypeGroupsService.GetByKeyAsync(key);
            // A null result is the only not-found signal here; the helper receives the label and
            // the raw key as given.
            if (typeTimeGroup == null)
            {
                return RENRIZANotFound("COST_ELEMENT_GROUP", key);
            }
            return Ok(typeTimeGroup);
        }
    }
}
