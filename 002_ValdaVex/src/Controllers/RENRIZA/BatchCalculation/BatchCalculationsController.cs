/*
 * Serves batch calculations over HTTP: listing, single reads, create, update, delete, and a
 * calculate action that starts a run for one calculation. Reads and writes go to the batch
 * calculations repository, and writes also pass the current user. The calculate action uses a
 * separate calculation-run repository. The class-level attribute requires read access on
 * batch-calculations, and every action that changes data or runs a calculation adds a write
 * requirement for the same area.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.RENRIZA.BatchCalculation
{
    [Route("api/renriza/BatchCalculations")]
    [Tags("Batch Calculations")]
    [RequirePermission("batch-calculations", AccessLevel.Read)]
    public class BatchCalculationsController : BaseODataController
    {
        private readonly IBatchCalculationsRepository batchCalculationsService;
        /// <summary>
        /// Used only by Calculate; all other actions use the batch calculations repository.
        /// </summary>
        private readonly ICalculationRunRepository calculationRunService;

        public BatchCalculationsController(
            IBatchCalculationsRepository batchCalculationsService,
            ICalculationRunRepository calculationRunService)
        {
            this.batchCalculationsService = batchCalculationsService;
            this.calculationRunService = calculationRunService;
        }

        [HttpPost("{key}/calculate")]
        [RequirePermission("batch-calculations", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<IActionResult> Calculate([FromRoute] int key, CancellationToken ct = default)
        {
            // The request's cancellation token is passed through, so RunAsync receives the signal
            // if the request is aborted.
            var json = await this.calculationRunService.RunAsync(key, ct);
            // The run's output is wrapped in an anonymous object, so the response body is an
            // object with a single json member rather than the raw value.
            return this.Ok(new { json });
        }

        [HttpGet]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(IQueryable<BatchCalculationDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BatchCalculationDto>> Get()
        {
            return Ok(this.batchCalculationsService.Get());
        }

        [HttpGet("{key}")]
        [ValdaVex.Infrastructure.Filters.OptimisticConcurrency("BEAS_PK_BATCHKALK")]
        [ProducesResponseType(typeof(BatchCalculationDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<BatchCalculationDto>> Get([FromRoute] int key)
        {
            var obj = await this.batchCalculationsService.GetByKeyAsync(key);
            // A missing record ends in the RENRIZANotFound response, which carries the
            // BATCH_CALCULATION code and the requested key.
            if (obj == null)
                return RENRIZANotFound("BATCH_CALCULATION", key);
            return Ok(obj);
        }

        [HttpPost]
        [RequirePermission("batch-calculations", AccessLevel.Write)]
        [ProducesResponseType(typeof(BatchCalculationDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<BatchCalculationDto>> Post([FromBody] BatchCalculationDto dto)
        {
            var currentUser = GetCurrentUser();
            var created = await batchCalculationsService.CreateAsync(dto, currentUser);
            // The 201 response links to the keyed Get overload through the action name Get and a
            // key route value taken from the created record's Id. For example, Id 42 gives a
            // location ending in BatchCalculations/42.
            return CreatedAtAction("Get", new { key = created.Id }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("batch-calculations", AccessLevel.Write)]
        [ValdaVex.Infrastructure.Filters.OptimisticConcurrency("BEAS_PK_BATCHKALK")]
        [ProducesResponseType(typeof(BatchCalculationDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<BatchCalculationDto>> Put([FromRoute] int key, [FromBody] BatchCalculationDto dto)
        {
            var currentUser = GetCurrentUser();
            // The route key and the body are passed separately, and this method does not compare
            // the key with any id inside the body.
            var updated = await batchCalculationsService.UpdateAsync(key, dto, currentUser);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("batch-calculations", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            // NoContent is returned once DeleteAsync completes without throwing; no record is read
            // first.
            await batchCalculationsService.DeleteAsync(key);
            return NoContent();
        }

    }
}
