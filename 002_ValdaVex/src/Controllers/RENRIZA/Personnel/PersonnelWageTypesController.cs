/*
 * Serves a personnel member's wage-type assignments under api/renriza/PersonnelWageTypes. Reading
 * requires personnel read access, and changes require write access. A month's list is looked up by
 * persId, jahr and monat from the query string. A single row is addressed by the route
 * persId/dateId/countId, and its datetime and int constraints stop a malformed segment from
 * matching any action. Each action passes its arguments straight to the repository, adds the
 * current user on create and update, and writes results with the PascalCase JSON options.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.PersonnelWageType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

/// <summary>
/// RENRIZA endpoints for personnel wage types: GET /api/renriza/PersonnelWageTypes?persId=&amp;jahr=2026&amp;monat=7
/// returns the wage-type assignments of a personnel member in the given month.
/// </summary>
[Route("api/renriza/PersonnelWageTypes")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelWageTypesController : BaseODataController
{
    /// <summary>
    /// Injected repository; the controller keeps no other state.
    /// </summary>
    private readonly IPersonnelWageTypesRepository personnelWageTypes;

    public PersonnelWageTypesController(IPersonnelWageTypesRepository personnelWageTypes)
    {
        this.personnelWageTypes = personnelWageTypes;
    }

    /// <summary>Gets the wage-type assignments of a personnel member for a month.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(List<PersonnelWageTypeDto>), 200)]
    public async Task<ActionResult> Get([FromQuery] string persId, [FromQuery] int jahr, [FromQuery] int monat)
    {
        // jahr and monat reach the repository unchecked, so how a value such as monat=13 is
        // handled depends entirely on the repository.
        var rows = await personnelWageTypes.GetByMonthAsync(persId, jahr, monat);
        // A month with no assignments still returns 200 with the repository's result, never a
        // not-found.
        return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Gets a wage-type assignment by its (persId, dateId, countId) composite key.</summary>
    [HttpGet("{persId}/{dateId:datetime}/{countId:int}")]
    [ProducesResponseType(typeof(PersonnelWageTypeDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Get([FromRoute] string persId, [FromRoute] DateTime dateId, [FromRoute] int countId)
    {
        var row = await personnelWageTypes.GetByKeyAsync(persId, dateId, countId);
        // The not-found response carries all three key parts, so it names the exact row asked for.
        if (row == null) return RENRIZANotFound("PERSONNEL_WAGE_TYPE", persId, dateId, countId);
        return new JsonResult(row, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Adds a wage-type assignment.</summary>
    [HttpPost]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(PersonnelWageTypeDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Post([FromBody] PersonnelWageTypeDto dto)
    {
        var created = await personnelWageTypes.CreateAsync(dto, GetCurrentUser());
        // Status 201 is set on the JsonResult directly, and no Location header is added for the
        // new row.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    /// <summary>Edits an assignment by its (persId, dateId, countId) composite key.</summary>
    [HttpPut("{persId}/{dateId:datetime}/{countId:int}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(PersonnelWageTypeDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Put([FromRoute] string persId, [FromRoute] DateTime dateId, [FromRoute] int countId, [FromBody] PersonnelWageTypeDto dto)
    {
        // The route values pick the row to change, while the body holds its new content.
        var updated = await personnelWageTypes.UpdateAsync(persId, dateId, countId, dto, GetCurrentUser());
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Deletes an assignment by its composite key.</summary>
    [HttpDelete("{persId}/{dateId:datetime}/{countId:int}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string persId, [FromRoute] DateTime dateId, [FromRoute] int countId)
    {
        await personnelWageTypes.DeleteAsync(persId, dateId, countId);
        // Sends 204 with no body once the repository call completes.
        return NoContent();
    }
}
