/*
 * Exposes complaint origin lines over HTTP with the same composite key of complaintId and
 * positionId, read from the query string on a by-key path. The class-level rule asks for Read
 * access on complaints, and POST, PUT and DELETE each also carry a Manipulate requirement. The
 * actions forward to the injected repository, pass the current user into create and update, and
 * turn results into statuses: null to not-found, creation to 201 with a link, update to 200 and
 * deletion to 204.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Complaint.ComplaintOriginLine;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.ComplaintOriginLines
{
    [Route("api/renriza/ComplaintOriginLines")]
    [Tags("Complaint Origin Lines")]
    [RequirePermission("complaints", AccessLevel.Read)]
    public class ComplaintOriginLinesController : BaseODataController
    {
        private readonly IComplaintOriginLinesRepository complaintOriginLinesService;

        public ComplaintOriginLinesController(IComplaintOriginLinesRepository complaintOriginLinesService)
        {
            this.complaintOriginLinesService = complaintOriginLinesService;
        }

        // GET api/renriza/ComplaintOriginLines
        [HttpGet]
        [ProducesResponseType(typeof(global::System.Linq.IQueryable<ComplaintOriginLineDto>), 200)]
        public ActionResult<global::System.Linq.IQueryable<ComplaintOriginLineDto>> Get()
        {
            // The repository's query is returned as is, and no paging or filtering is applied in
            // this method.
            return Ok(complaintOriginLinesService.Get());
        }

        // GET api/renriza/ComplaintOriginLines/by-key?complaintId={}&positionId={}
        [HttpGet("by-key")]
        [ProducesResponseType(typeof(ComplaintOriginLineDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ComplaintOriginLineDto>> GetByKey([FromQuery] int complaintId, [FromQuery] int positionId)
        {
            var orig = await complaintOriginLinesService.GetByKeyAsync(complaintId, positionId);
            // Only a null result counts as missing here, and the entity label plus both key parts
            // go to the not-found helper.
            if (orig == null)
            {
                return RENRIZANotFound("COMPLAINT_ORIGIN_LINE", complaintId, positionId);
            }
            return Ok(orig);
        }

        // POST api/renriza/ComplaintOriginLines
        [HttpPost]
        [RequirePermission("complaints", AccessLevel.Manipulate)]
        [ProducesResponseType(typeof(ComplaintOriginLineDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ComplaintOriginLineDto>> Post([FromBody] ComplaintOriginLineDto dto)
        {
            var user = GetCurrentUser();
            var createdDto = await complaintOriginLinesService.CreateAsync(dto, user);
            // The link is built from the created dto's ComplaintId and PositionId, so a line
            // created as 7/1 is linked as by-key?complaintId=7&positionId=1.
            return CreatedAtAction(nameof(GetByKey), new { complaintId = createdDto.ComplaintId, positionId = createdDto.PositionId }, createdDto);
        }

        // PUT api/renriza/ComplaintOriginLines/by-key?complaintId={}&positionId={}
        [HttpPut("by-key")]
        [RequirePermission("complaints", AccessLevel.Manipulate)]
        [ProducesResponseType(typeof(ComplaintOriginLineDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ComplaintOriginLineDto>> Put([FromQuery] int complaintId, [FromQuery] int positionId, [FromBody] ComplaintOriginLineDto dto)
        {
            var user = GetCurrentUser();
            // Absent query values arrive as 0, so an update without them targets the pair (0, 0).
            var updatedDto = await complaintOriginLinesService.UpdateAsync(complaintId, positionId, dto, user);
            return Ok(updatedDto);
        }

        // DELETE api/renriza/ComplaintOriginLines/by-key?complaintId={}&positionId={}
        [HttpDelete("by-key")]
        [RequirePermission("complaints", AccessLevel.Manipulate)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromQuery] int complaintId, [FromQuery] int positionId)
        {
            await complaintOriginLinesService.DeleteAsync(complaintId, positionId);
            // Nothing from the delete call is checked, and reaching this line means it finished
            // and yields 204.
            return NoContent();
        }
    }
}
