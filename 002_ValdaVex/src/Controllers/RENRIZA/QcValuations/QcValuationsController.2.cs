/*
 * Provides read, create, update and delete endpoints for QC valuation records keyed by a string
 * ValuationId, each passing straight through to the valuations repository. The class attribute
 * requires Read level on qc-valuations, and the three write actions add their own Write-level
 * attribute. Create and update forward the user from GetCurrentUser, and a create answers 201 with
 * a Location built from the new record's ValuationId.
 */
namespace ValdaVex.Controllers.RENRIZA.QcValuations
{
    using ValdaVex.Others.Authorization;
    using ValdaVex.Others.Controllers;
    using BeasBusiness.Models.QcValuation;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Controller for managing QC valuation records
    /// </summary>
    [Route("api/renriza/QcValuations")]
    [Tags("QC Valuations")]
    [RequirePermission("qc-valuations", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class QcValuationsController : BaseODataController
    {
        private readonly IQcValuationsRepository qcValuationsService;

        public QcValuationsController(IQcValuationsRepository qcValuationsService)
        {
            this.qcValuationsService = qcValuationsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<QcValuationDto>), 200)]
        public ActionResult<IQueryable<QcValuationDto>> Get()
        {
            // The query is handed back unmaterialized and runs when the response is serialized.
            return Ok(this.qcValuationsService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(QcValuationDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcValuationDto>> Get([FromRoute] string key)
        {
            var entity = await this.qcValuationsService.GetByKeyAsync(key);
            // A null lookup returns the shared not-found response labelled "QC Valuation",
            // reporting ValuationId with the key that was asked for.
            if (entity == null)
                return this.RENRIZANotFound("QC Valuation", ("ValuationId", key));
            return Ok(entity);
        }

        [HttpPost]
        [RequirePermission("qc-valuations", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(typeof(QcValuationDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QcValuationDto>> Post([FromBody] QcValuationDto dto)
        {
            var user = this.GetCurrentUser();
            var created = await this.qcValuationsService.CreateAsync(dto, user);
            // nameof(Get) plus the key route value target the keyed Get. The key is taken from
            // CreateAsync's result rather than from dto.
            return CreatedAtAction(nameof(Get), new { key = created.ValuationId }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("qc-valuations", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(typeof(QcValuationDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QcValuationDto>> Put(
            [FromRoute] string key,
            [FromBody] QcValuationDto dto)
        {
            var user = this.GetCurrentUser();
            // key and dto go to UpdateAsync as they arrive; nothing here checks that they name the
            // same record.
            var updated = await this.qcValuationsService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("qc-valuations", BeasBusiness.Models.Permission.AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // 204 is returned once DeleteAsync completes, and this action does no existence check
            // of its own.
            await this.qcValuationsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
