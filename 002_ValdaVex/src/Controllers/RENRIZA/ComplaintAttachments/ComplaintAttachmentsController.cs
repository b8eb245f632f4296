/*
 * Serves complaint attachments over HTTP, each addressed by the pair complaintId and positionId,
 * which are sent as query parameters on a fixed by-key path. Reads require Read access on
 * complaints, and the three write actions declare Manipulate access. Every action delegates to the
 * injected repository, hands it the current user on create and update, and maps the result to a
 * status: a null lookup to not-found, create to 201, update to 200 and delete to 204.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Complaint.ComplaintAttachment;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.ComplaintAttachments
{
    [Route("api/renriza/ComplaintAttachments")]
    [Tags("Complaint Attachments")]
    [RequirePermission("complaints", AccessLevel.Read)]
    public class ComplaintAttachmentsController : BaseODataController
    {
        /// <summary>
        /// This is the only state the controller holds, and the controller adds no validation of
        /// its own.
        /// </summary>
        private readonly IComplaintAttachmentsRepository complaintAttachmentsService;

        public ComplaintAttachmentsController(IComplaintAttachmentsRepository complaintAttachmentsService)
        {
            this.complaintAttachmentsService = complaintAttachmentsService;
        }

        // GET api/renriza/ComplaintAttachments
        [HttpGet]
        [ProducesResponseType(typeof(global::System.Linq.IQueryable<ComplaintAttachmentDto>), 200)]
        public ActionResult<global::System.Linq.IQueryable<ComplaintAttachmentDto>> Get()
        {
            return Ok(complaintAttachmentsService.Get());
        }

        // GET api/renriza/ComplaintAttachments/by-key?complaintId={}&positionId={}
        [HttpGet("by-key")]
        [ProducesResponseType(typeof(ComplaintAttachmentDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ComplaintAttachmentDto>> GetByKey([FromQuery] int complaintId, [FromQuery] int positionId)
        {
            // Missing query parameters bind as 0 instead of failing, so such a request looks up
            // the pair (0, 0).
            var attachment = await complaintAttachmentsService.GetByKeyAsync(complaintId, positionId);
            if (attachment == null)
            {
                return RENRIZANotFound("COMPLAINT_ATTACHMENT", complaintId, positionId);
            }
            return Ok(attachment);
        }

        // POST api/renriza/ComplaintAttachments
        [HttpPost]
        [RequirePermission("complaints", AccessLevel.Manipulate)]
        [ProducesResponseType(typeof(ComplaintAttachmentDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ComplaintAttachmentDto>> Post([FromBody] ComplaintAttachmentDto dto)
        {
            var user = GetCurrentUser();
            var createdDto = await complaintAttachmentsService.CreateAsync(dto, user);
            // The key values come from the returned dto, so whatever creation assigned is what the
            // link carries. For ComplaintId 5 and PositionId 2 the Location points at
            // by-key?complaintId=5&positionId=2, because values outside the route template become
            // query string.
            return CreatedAtAction(nameof(GetByKey), new { complaintId = createdDto.ComplaintId, positionId = createdDto.PositionId }, createdDto);
        }

        // PUT api/renriza/ComplaintAttachments/by-key?complaintId={}&positionId={}
        [HttpPut("by-key")]
        [RequirePermission("complaints", AccessLevel.Manipulate)]
        [ProducesResponseType(typeof(ComplaintAttachmentDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ComplaintAttachmentDto>> Put([FromQuery] int complaintId, [FromQuery] int positionId, [FromBody] ComplaintAttachmentDto dto)
        {
            var user = GetCurrentUser();
            // The query pair picks the row, and the body is forwarded unchanged beside it.
            var updatedDto = await complaintAttachmentsService.UpdateAsync(complaintId, positionId, dto, user);
            return Ok(updatedDto);
        }

        // DELETE api/renriza/ComplaintAttachments/by-key?complaintId={}&positionId={}
        [HttpDelete("by-key")]
        [RequirePermission("complaints", AccessLevel.Manipulate)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromQuery] int complaintId, [FromQuery] int positionId)
        {
            await complaintAttachmentsService.DeleteAsync(complaintId, positionId);
            // The awaited call's outcome is not inspected, so 204 follows whenever it completes,
            // and the documented 404 has to come from outside this method body.
            return NoContent();
        }
    }
}
