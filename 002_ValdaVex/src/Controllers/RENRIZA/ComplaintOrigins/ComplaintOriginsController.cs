/*
 * Manages complaint origins, which are keyed by a string code in the route rather than by a
 * number. Reading needs Read access on complaint-origins, and writes declare Manipulate access as
 * well. The single-origin GET and PUT share an OptimisticConcurrency filter with the same
 * argument, while the list, create and delete actions do not carry it. Each action hands its work
 * to the injected repository and converts the outcome into an HTTP status.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ComplaintOrigin;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.ComplaintOrigins
{
    [Route("api/renriza/ComplaintOrigins")]
    [Tags("Complaint Origins")]
    [RequirePermission("complaint-origins", AccessLevel.Read)]
    public class ComplaintOriginsController : BaseODataController
    {
        /// <summary>
        /// Every action uses this field, and the controller keeps nothing else between calls.
        /// </summary>
        private readonly IComplaintOriginsRepository complaintOriginsService;

        public ComplaintOriginsController(IComplaintOriginsRepository complaintOriginsService)
        {
            this.complaintOriginsService = complaintOriginsService;
        }

        // GET api/renriza/ComplaintOrigins
        [HttpGet]
        [ProducesResponseType(typeof(global::System.Linq.IQueryable<ComplaintOriginDto>), 200)]
        public ActionResult<global::System.Linq.IQueryable<ComplaintOriginDto>> Get()
        {
            return Ok(complaintOriginsService.Get());
        }

        // GET api/renriza/ComplaintOrigins/{key}
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_RECLAMATION_MD_CAUSER")]
        [ProducesResponseType(typeof(ComplaintOriginDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ComplaintOriginDto>> Get([FromRoute] string key)
        {
            var origin = await complaintOriginsService.GetByKeyAsync(key);
            // A null lookup becomes a not-found response tagged with the label and the code that
            // was asked for.
            if (origin == null)
            {
                return RENRIZANotFound("COMPLAINT_ORIGIN", key);
            }
            return Ok(origin);
        }

        // POST api/renriza/ComplaintOrigins
        [HttpPost]
        [RequirePermission("complaint-origins", AccessLevel.Manipulate)]
        [ProducesResponseType(typeof(ComplaintOriginDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<ComplaintOriginDto>> Post([FromBody] ComplaintOriginDto dto)
        {
            var user = GetCurrentUser();
            var createdDto = await complaintOriginsService.CreateAsync(dto, user);
            // nameof(Get) names both Get overloads, and the key value carries the created Code, so
            // an origin with Code ABC is passed as key = ABC.
            return CreatedAtAction(nameof(Get), new { key = createdDto.Code }, createdDto);
        }

        // PUT api/renriza/ComplaintOrigins/{key}
        [HttpPut("{key}")]
        [RequirePermission("complaint-origins", AccessLevel.Manipulate)]
        [OptimisticConcurrency("BEAS_RECLAMATION_MD_CAUSER")]
        [ProducesResponseType(typeof(ComplaintOriginDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ComplaintOriginDto>> Put([FromRoute] string key, [FromBody] ComplaintOriginDto dto)
        {
            var user = GetCurrentUser();
            // The route key, not any code in the body, identifies the origin passed to
            // UpdateAsync.
            var updatedDto = await complaintOriginsService.UpdateAsync(key, dto, user);
            return Ok(updatedDto);
        }

        // DELETE api/renriza/ComplaintOrigins/{key}
        [HttpDelete("{key}")]
        [RequirePermission("complaint-origins", AccessLevel.Manipulate)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // The 404 and 409 listed above only document outcomes, and this body itself returns
            // 204 once the awaited call completes.
            await complaintOriginsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
