using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcBlockageReasons
{
    /// <summary>
    /// API controller for QC Blockage Reasons (BEAS_QSSPERRGRUND) — lookup table of reasons
    /// used to classify blockages.
    /// </summary>
    [Route("api/renriza/QcBlockageReasons")]
    [Tags("QC Blockage Reasons")]
    [RequirePermission("qc-blockage-reasons", AccessLevel.Read)]
    public class QcBlockageReasonsController : BaseODataController
    {
        private readonly IQcBlockageReasonsRepository qcBlockageReasonsService;

        /// <inheritdoc />
        public QcBlockageReasonsController(IQcBlockageReasonsRepository qcBlockageReasonsService)
        {
            this.qcBlockageReasonsService = qcBlockageReasonsService;
        }

        /// <summary>
        /// Returns all QC Blockage Reasons.
        /// </summary>
        /// <returns>An IQueryable of QcBlockageReasonDto.</returns>
        /// <response code="200">Returns the list of QC Blockage Reasons.</response>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<QcBlockageReasonDto>), 200)]
        public ActionResult<IQueryable<QcBlockageReasonDto>> Get()
        {
            // The query is returned unexecuted, so the rows are only read when the response is
            // written.
            return Ok(qcBlockageReasonsService.Get());
        }

        /// <summary>
        /// Returns a QC Blockage Reason by key.
        /// </summary>
        /// <param name="key">The blockage reason code.</param>
        /// <returns>The QcBlockageReasonDto.</returns>
        /// <response code="200">Returns the QC Blockage Reason.</response>
        /// <response code="404">QC Blockage Reason not found.</response>
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_QSSPERRGRUND", new string[] { })]
        [ProducesResponseType(typeof(QcBlockageReasonDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcBlockageReasonDto>> Get([FromRoute] string key)
        {
            // The key comes from the route as given, and a null result maps to 404.
            var reason = await qcBlockageReasonsService.GetByKeyAsync(key);

            if (reason == null)
            {
                // The cast turns the not-found result into the action's declared
                // ActionResult<QcBlockageReasonDto> return type.
                return (ActionResult<QcBlockageReasonDto>)RENRIZANotFound("QC_BLOCKAGE_REASON", key);
            }

            // Unlike the inspection plan endpoints, this returns through Ok and uses the default
            // serializer settings.
            return Ok(reason);
        }

        /// <summary>
        /// Creates a new QC Blockage Reason.
        /// </summary>
        /// <param name="dto">The QC Blockage Reason to create.</param>
        /// <returns>The created QcBlockageReasonDto.</returns>
        /// <response code="201">QC Blockage Reason created successfully.</response>
        /// <response code="400">Invalid data.</response>
        [HttpPost]
        [RequirePermission("qc-blockage-reasons", AccessLevel.Write)]
        [ProducesResponseType(typeof(QcBlockageReasonDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QcBlockageReasonDto>> Post([FromBody] QcBlockageReasonDto dto)
        {
            var userId = GetCurrentUser();
            // The current user is passed so the repository can record who created the reason.
            var result = await qcBlockageReasonsService.CreateAsync(dto, userId);

            // The Location header points at the Get overload that takes a key, and it uses the
            // code the repository returned after creation, not the code sent in.
            return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
        }

        /// <summary>
        /// Updates an existing QC Blockage Reason.
        /// </summary>
        /// <param name="key">The blockage reason code.</param>
        /// <param name="dto">The QC Blockage Reason data to update.</param>
        /// <returns>The updated QcBlockageReasonDto.</returns>
        /// <response code="200">QC Blockage Reason updated successfully.</response>
        /// <response code="400">Invalid data.</response>
        /// <response code="404">QC Blockage Reason not found.</response>
        [HttpPut("{key}")]
        [RequirePermission("qc-blockage-reasons", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_QSSPERRGRUND", new string[] { })]
        [ProducesResponseType(typeof(QcBlockageReasonDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcBlockageReasonDto>> Put([FromRoute] string key, [FromBody] QcBlockageReasonDto dto)
        {
            var userId = GetCurrentUser();
            // The route key selects the reason to update, and the code inside the dto is not used
            // to find the row.
            var result = await qcBlockageReasonsService.UpdateAsync(key, dto, userId);

            return Ok(result);
        }

        /// <summary>
        /// Deletes a QC Blockage Reason.
        /// </summary>
        /// <param name="key">The blockage reason code.</param>
        /// <returns>No content.</returns>
        /// <response code="204">QC Blockage Reason deleted successfully.</response>
        /// <response code="404">QC Blockage Reason not found.</response>
        [HttpDelete("{key}")]
        [RequirePermission("qc-blockage-reasons", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // NoContent is returned only if DeleteAsync completes. The repository decides what
            // happens for an unknown key or a reason that is still referenced.
            await qcBlockageReasonsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
