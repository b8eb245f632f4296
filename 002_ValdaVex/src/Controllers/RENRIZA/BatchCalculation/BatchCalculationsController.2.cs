using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BatchCalculation;

/// <summary>
/// Handles batch calculation operations.
/// </summary>
[Route("api/renriza/BatchCalculations")]
[Tags("Batch Calculations")]
[RequirePermission("batch-calculations", AccessLevel.Read)]
public class BatchCalculationsController : BaseODataController
{
    /// <summary>
    /// Only the calculate action uses the run repository; every other action goes through the batch
    /// calculations repository.
    /// </summary>
    private readonly IBatchCalculationsRepository batchCalculationsService;
    private readonly ICalculationRunRepository calculationRunService;

    /// <summary>
    /// Initializes a new instance of the <see cref="BatchCalculationsController"/> class.
    /// </summary>
    /// <param name="batchCalculationsService">The batch calculations repository service.</param>
    /// <param name="calculationRunService">The calculation run repository service.</param>
    public BatchCalculationsController(
        IBatchCalculationsRepository batchCalculationsService,
        ICalculationRunRepository calculationRunService)
    {
        this.batchCalculationsService = batchCalculationsService;
        this.calculationRunService = calculationRunService;
    }
    /// <summary>
    /// Executes the calculation run for a specific batch calculation.
    /// </summary>
    /// <param name="key">The batch calculation ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Success message.</returns>
    [HttpPost("{key}/calculate")]
    [RequirePermission("batch-calculations", AccessLevel.Write)]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Calculate([FromRoute] int key, CancellationToken ct = default)
    {
        // The run's result is wrapped as the "message" field of an anonymous object instead of
        // being returned bare. Clients read it from that field, so renaming the property changes
        // the response contract.
        var result = await calculationRunService.RunAsync(key, ct);
        return Ok(new { message = result });
    }

    /// <summary>
    /// Retrieves all batch calculations.
    /// </summary>
    /// <returns>Queryable collection of batch calculations.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BatchCalculationDto>), 200)]
    public ActionResult<IQueryable<BatchCalculationDto>> Get()
    {
        // This returns the IQueryable without materializing it, so OData query options can still
        // narrow the query before it executes. Calling ToList here would load every row first.
        return Ok(batchCalculationsService.Get());
    }

    /// <summary>
    /// Retrieves a specific batch calculation by ID.
    /// </summary>
    /// <param name="key">The batch calculation ID.</param>
    /// <returns>The batch calculation if found.</returns>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(BatchCalculationDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BatchCalculationDto>> Get([FromRoute] int key)
    {
        var result = await batchCalculationsService.GetByKeyAsync(key);
        // A null result turns into the standard RENRIZA not-found response, carrying the entity name
        // and the Id that was looked up.
        if (result == null)
        {
            return RENRIZANotFound("Batch Calculation", ("Id", key));
        }

        return Ok(result);
    }

    /// <summary>
    /// Creates a new batch calculation.
    /// </summary>
    /// <param name="dto">The batch calculation data.</param>
    /// <returns>The created batch calculation.</returns>
    [HttpPost]
    [RequirePermission("batch-calculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(BatchCalculationDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<BatchCalculationDto>> Post([FromBody] BatchCalculationDto dto)
    {
        // The current user goes to the repository with the data, so create and update are
        // attributed to the caller and not to anything in the DTO.
        var user = GetCurrentUser();
        var result = await batchCalculationsService.CreateAsync(dto, user);

        // The Location header points at the single-item Get via nameof(Get). Its route value must
        // be named "key" to match that action's parameter, otherwise the link cannot be generated.
        return CreatedAtAction(nameof(Get), new { key = result.Id }, result);
    }

    /// <summary>
    /// Updates an existing batch calculation.
    /// </summary>
    /// <param name="key">The batch calculation ID.</param>
    /// <param name="dto">The batch calculation data.</param>
    /// <returns>The updated batch calculation.</returns>
    [HttpPut("{key}")]
    [RequirePermission("batch-calculations", AccessLevel.Write)]
    [ProducesResponseType(typeof(BatchCalculationDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BatchCalculationDto>> Put(
        [FromRoute] int key,
        [FromBody] BatchCalculationDto dto)
    {
        var user = GetCurrentUser();
        // The route key is passed next to the DTO, and this action never compares it with any Id
        // inside the DTO.
        var result = await batchCalculationsService.UpdateAsync(key, dto, user);

        return Ok(result);
    }

    /// <summary>
    /// Deletes a batch calculation by ID.
    /// </summary>
    /// <param name="key">The batch calculation ID.</param>
    /// <returns>No content if deletion succeeds.</returns>
    [HttpDelete("{key}")]
    [RequirePermission("batch-calculations", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        // This action checks no existence itself and always returns 204. The advertised 404 can
        // come only from the repository call.
        await batchCalculationsService.DeleteAsync(key);
        return NoContent();
    }
}
