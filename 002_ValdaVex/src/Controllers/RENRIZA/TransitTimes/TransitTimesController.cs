/*
 * Manages transit times between two resources under api/renriza/TransitTimes, gated by View on
 * resources, with Edit added on writes. Each record is addressed by a composite key of source and
 * destination resource id, and both route segments are passed together to every by-key repository
 * call. Alongside the OData list there is a fixed Default route for default values and the usual
 * create, read, update and delete. Post and Put read the user code straight from the "UserCode"
 * claim, falling back to "System". The Default route is literal, so a request to Default/X is
 * handled by the two-segment key routes, not by GetDefault.
 */
using ValdaVex.Infrastructure.Authorization;
using Permission = BeasBusiness.Models.Permission;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;

namespace ValdaVex.Controllers.RENRIZA.TransitTimes
{
    /// <summary>
    /// Provides API endpoints for managing the transit times in the system.
    /// </summary>
    [Route("api/renriza/TransitTimes")]
    [Tags("Transit Times")]
    [RequirePermission("resources", Permission.AccessLevel.View)]
    public class TransitTimesController(ITransitTimesRepository transitTimesService) : BaseODataController
    {
        // GET: api/TransitTimes
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.Resource.TransitTime.TransitTimeDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BeasBusiness.Models.Resource.TransitTime.TransitTimeDto>> Get()
        {
            // Returns the repository query unenumerated; rows are read when the response is
            // written.
            return Ok(transitTimesService.Get());
        }

        // GET: api/TransitTimes/Default
        [HttpGet("Default")]
        [ProducesResponseType(typeof(BeasBusiness.Models.Resource.TransitTime.TransitTimeDefaultDto), StatusCodes.Status200OK)]
        public async Task<ActionResult<BeasBusiness.Models.Resource.TransitTime.TransitTimeDefaultDto>> GetDefault()
        {
            // Defaults go out through JsonResult with the PascalCase options instead of the
            // default output formatter, so their JSON naming can differ from the other actions in
            // this controller.
            var result = await transitTimesService.GetTransitTimeDefaultsAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        // GET: api/TransitTimes/{keySourceResourceId}/{keyDestinationResourceId}
        [HttpGet("{keySourceResourceId}/{keyDestinationResourceId}")]
        [ProducesResponseType(typeof(BeasBusiness.Models.Resource.TransitTime.TransitTimeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<BeasBusiness.Models.Resource.TransitTime.TransitTimeDto>> GetByKey(
            [FromRoute] string keySourceResourceId, [FromRoute] string keyDestinationResourceId)
        {
            // Both ids are matched together; a null result yields the "TRANSIT_TIME" not-found
            // response carrying both keys in source-then-destination order.
            var transitTime = await transitTimesService.GetByKeyAsync(keySourceResourceId, keyDestinationResourceId);
            if (transitTime == null)
            {
                return RENRIZANotFound("TRANSIT_TIME", keySourceResourceId, keyDestinationResourceId);
            }
            return Ok(transitTime);
        }

        // POST: api/TransitTimes
        [HttpPost]
        [RequirePermission("resources", Permission.AccessLevel.Edit)]
        [ProducesResponseType(typeof(BeasBusiness.Models.Resource.TransitTime.TransitTimeDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<BeasBusiness.Models.Resource.TransitTime.TransitTimeDto>> Post([FromBody] BeasBusiness.Models.Resource.TransitTime.TransitTimeDto dto)
        {
            // Missing "UserCode" claim means FindFirst returns null and the user falls back to
            // "System".
            var user = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await transitTimesService.CreateAsync(dto, user);
            // The Location header comes from the saved result's ids; for example, SourceResourceId
            // "R1" and DestinationResourceId "R2" produce api/renriza/TransitTimes/R1/R2, the
            // GetByKey route.
            return CreatedAtAction(nameof(GetByKey), new { keySourceResourceId = result.SourceResourceId, keyDestinationResourceId = result.DestinationResourceId }, result);
        }

        // PUT: api/TransitTimes/{keySourceResourceId}/{keyDestinationResourceId}
        [HttpPut("{keySourceResourceId}/{keyDestinationResourceId}")]
        [RequirePermission("resources", Permission.AccessLevel.Edit)]
        [ProducesResponseType(typeof(BeasBusiness.Models.Resource.TransitTime.TransitTimeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<BeasBusiness.Models.Resource.TransitTime.TransitTimeDto>> Put(
            [FromRoute] string keySourceResourceId, [FromRoute] string keyDestinationResourceId,
            [FromBody] BeasBusiness.Models.Resource.TransitTime.TransitTimeDto dto)
        {
            var user = User.FindFirst("UserCode")?.Value ?? "System";
            // The route ids, not those in the body, are what this action passes as the record key,
            // and the body goes along unchanged together with the user code.
            var result = await transitTimesService.UpdateAsync(keySourceResourceId, keyDestinationResourceId, dto, user);
            return Ok(result);
        }

        // DELETE: api/TransitTimes/{keySourceResourceId}/{keyDestinationResourceId}
        [HttpDelete("{keySourceResourceId}/{keyDestinationResourceId}")]
        [RequirePermission("resources", Permission.AccessLevel.Edit)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string keySourceResourceId, [FromRoute] string keyDestinationResourceId)
        {
            // Deletes by the composite key without passing a user, and answers 204 with no body.
            await transitTimesService.DeleteAsync(keySourceResourceId, keyDestinationResourceId);
            return NoContent();
        }
    }
}
