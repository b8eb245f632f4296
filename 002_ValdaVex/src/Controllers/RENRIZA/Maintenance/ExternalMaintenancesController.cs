using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;

namespace ValdaVex.Controllers.RENRIZA.Maintenance;

/// <summary>
/// API controller for SAP B1 External Maintenances.
/// </summary>
[Route("api/renriza/ExternalMaintenances")]
[Tags("External Maintenances")]
[RequirePermission("external-maintenance", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class ExternalMaintenancesController : BaseODataController
{
    /// <summary>
    /// The integer key used by every action is the maintenance number returned on create.
    /// </summary>
    private readonly IExternalMaintenancesRepository externalMaintenancesService;

    public ExternalMaintenancesController(
        IExternalMaintenancesRepository externalMaintenancesService)
    {
        this.externalMaintenancesService = externalMaintenancesService;
    }
    /// <summary>
    /// Gets all external maintenances with optional OData support.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ExternalMaintenanceDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ExternalMaintenanceDto>> Get()
    {
        // Returned as a query so OData options such as filtering and paging apply before the
        // records are read.
        return Ok(externalMaintenancesService.Get());
    }

    /// <summary>
    /// Gets a single external maintenance by key.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_MAINTENANCEOBJECT")]
    [ProducesResponseType(typeof(ExternalMaintenanceDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ExternalMaintenanceDto>> Get([FromRoute] int key)
    {
        // A null result for an unknown maintenance number is turned into a 404 here.
        var entity = await externalMaintenancesService.GetByKeyAsync(key);
        if (entity == null)
            return RENRIZANotFound("EXTERNAL_MAINTENANCE", key.ToString());
        return Ok(entity);
    }

    /// <summary>
    /// Creates a new external maintenance in Business One via Service Layer.
    /// </summary>
    [HttpPost]
    [RequirePermission("external-maintenance", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [ProducesResponseType(typeof(ExternalMaintenanceDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ExternalMaintenanceDto>> Post([FromBody] ExternalMaintenanceDto dto)
    {
        // The caller is passed along so the created record can be attributed to that user.
        var currentUser = GetCurrentUser();
        var created = await externalMaintenancesService.CreateAsync(dto, currentUser);
        // MaintenanceNumber is the key the single-key Get accepts, so the Location header resolves
        // to the new record.
        return CreatedAtAction(nameof(Get), new { key = created.MaintenanceNumber }, created);
    }

    /// <summary>
    /// Updates an existing external maintenance in Business One via Service Layer PATCH.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("external-maintenance", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [OptimisticConcurrency("BEAS_MAINTENANCEOBJECT")]
    [ProducesResponseType(typeof(ExternalMaintenanceDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ExternalMaintenanceDto>> Put([FromRoute] int key, [FromBody] ExternalMaintenanceDto dto)
    {
        var currentUser = GetCurrentUser();
        // Read and update share the BEAS_MAINTENANCEOBJECT concurrency table name, so a version
        // taken from Get is checked against the same source on Put.
        var updated = await externalMaintenancesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    /// <summary>
    /// Deletes an external maintenance from Business One via Service Layer DELETE.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("external-maintenance", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        // No existence check is made first; an unknown key surfaces only through what the
        // repository throws.
        await externalMaintenancesService.DeleteAsync(key);
        return NoContent();
    }

    /// <summary>
    /// Gets the change log for an external maintenance. Response uses
    /// RenrizaJsonOptions.PascalCase.
    /// </summary>
    [HttpGet("{key}/changelog")]
    [ProducesResponseType(typeof(List<ChangeLogEntryDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<List<ChangeLogEntryDto>>> GetChangeLog([FromRoute] int key)
    {
        // The key is not checked here, so an unknown maintenance number yields whatever the
        // repository returns, possibly an empty list rather than the declared 404.
        var entries = await externalMaintenancesService.GetChangeLogAsync(key);
        // A JsonResult with explicit options bypasses the default OData and JSON formatters, so
        // this response alone keeps the PascalCase property names.
        return new JsonResult(entries, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
}
