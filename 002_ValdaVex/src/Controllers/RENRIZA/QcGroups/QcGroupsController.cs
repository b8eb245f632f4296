using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcGroups
{
    /// <summary>
    /// API controller for QC Groups (BEAS_QSGROUP) — lookup table of sampling plan groups
    /// used by inspection plans.
    /// </summary>
    [Route("api/renriza/QcGroups")]
    [Tags("QC Groups")]
    [RequirePermission("qc-groups", AccessLevel.Read)]
    public class QcGroupsController : BaseODataController
    {
        private readonly IQcGroupsRepository qcGroupsService;

        /// <inheritdoc />
        public QcGroupsController(IQcGroupsRepository qcGroupsService)
        {
            this.qcGroupsService = qcGroupsService;
        }

        /// <summary>
        /// Returns all QC Groups.
        /// </summary>
        /// <returns>An IQueryable of QcGroupDto.</returns>
        /// <response code="200">Returns the list of QC Groups.</response>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<QcGroupDto>), 200)]
        public ActionResult<IQueryable<QcGroupDto>> Get()
        {
            // The query is returned unexecuted, so the rows are only read when the response is
            // written.
            return Ok(qcGroupsService.Get());
        }

        /// <summary>
        /// Returns a QC Group by key.
        /// </summary>
        /// <param name="key">The QC Group code.</param>
        /// <returns>The QcGroupDto.</returns>
        /// <response code="200">Returns the QC Group.</response>
        /// <response code="404">QC Group not found.</response>
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_QSGROUP", new string[] { })]
        [ProducesResponseType(typeof(QcGroupDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcGroupDto>> Get([FromRoute] string key)
        {
            // The key comes from the route as given, and a null result maps to 404.
            var qcGroup = await qcGroupsService.GetByKeyAsync(key);

            if (qcGroup == null)
            {
                // The cast turns the not-found result into the action's declared
                // ActionResult<QcGroupDto> return type.
                return (ActionResult<QcGroupDto>)RENRIZANotFound("QC_GROUP", key);
            }

            // Unlike the inspection plan endpoints, this returns through Ok and uses the default
            // serializer settings.
            return Ok(qcGroup);
        }

        /// <summary>
        /// Creates a new QC Group.
        /// </summary>
        /// <param name="dto">The QC Group to create.</param>
        /// <returns>The created QcGroupDto.</returns>
        /// <response code="201">QC Group created successfully.</response>
        /// <response code="400">Invalid data.</response>
        [HttpPost]
        [RequirePermission("qc-groups", AccessLevel.Write)]
        [ProducesResponseType(typeof(QcGroupDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QcGroupDto>> Post([FromBody] QcGroupDto dto)
        {
            var userId = GetCurrentUser();
            // The current user is passed so the repository can record who created the group.
            var result = await qcGroupsService.CreateAsync(dto, userId);

            // The Location header points at the Get overload that takes a key, and it uses the
            // code the repository returned. A code changed or filled in during creation therefore
            // appears in the link.
            return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
        }

        /// <summary>
        /// Updates an existing QC Group.
        /// </summary>
        /// <param name="key">The QC Group code.</param>
        /// <param name="dto">The QC Group data to update.</param>
        /// <returns>The updated QcGroupDto.</returns>
        /// <response code="200">QC Group updated successfully.</response>
        /// <response code="400">Invalid data.</response>
        /// <response code="404">QC Group not found.</response>
        [HttpPut("{key}")]
        [RequirePermission("qc-groups", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_QSGROUP", new string[] { })]
        [ProducesResponseType(typeof(QcGroupDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcGroupDto>> Put([FromRoute] string key, [FromBody] QcGroupDto dto)
        {
            var userId = GetCurrentUser();
            // The route key selects the group to update, and the code inside the dto is not used
            // to find the row.
            var result = await qcGroupsService.UpdateAsync(key, dto, userId);

            return Ok(result);
        }

        /// <summary>
        /// Deletes a QC Group.
        /// </summary>
        /// <param name="key">The QC Group code.</param>
        /// <returns>No content.</returns>
        /// <response code="204">QC Group deleted successfully.</response>
        /// <response code="404">QC Group not found.</response>
        [HttpDelete("{key}")]
        [RequirePermission("qc-groups", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // NoContent is returned only if DeleteAsync completes. The repository decides what
            // happens for an unknown key.
            await qcGroupsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
