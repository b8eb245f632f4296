/*
 * Exposes shift definitions under api/renriza/ShiftDefinitions, keyed by the SchichtId string, and
 * forwards every action to the injected shift-definitions repository. Reads need Read on
 * shift-definitions, and create, update and delete also declare Write. Unlike the other keyed
 * controllers here, create and delete also advertise 409 Conflict. No action body here returns a
 * 409 itself, so that status can only come from outside these bodies.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.ShiftDefinitions;

[Route("api/renriza/ShiftDefinitions")]
[Tags("Shift Definitions")]
[RequirePermission("shift-definitions", AccessLevel.Read)]
public class ShiftDefinitionsController : BaseODataController
{
    /// <summary>
    /// This repository is the only dependency, and the controller keeps no other state between
    /// calls.
    /// </summary>
    private readonly IShiftDefinitionsRepository shiftDefinitionsService;

    public ShiftDefinitionsController(IShiftDefinitionsRepository shiftDefinitionsService)
    {
        this.shiftDefinitionsService = shiftDefinitionsService;
    }

    /// <summary>
    /// OData-compatible flat query over shift definitions.
    /// </summary>
    /// <returns>Shift Definitions</returns>  
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ShiftDefinitionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ShiftDefinitionDto>> Get()
    {
        // Returned as a query without enumeration, so it executes when the response body is
        // written.
        return Ok(shiftDefinitionsService.Get());
    }

    /// <summary>
    /// Returns one shift definition by its SchichtId key.
    /// </summary>
    /// <returns>Shift Definition</returns>  
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ShiftDefinitionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ShiftDefinitionDto>> Get([FromRoute] string key)
    {
        var dto = await shiftDefinitionsService.GetByKeyAsync(key);
        // The not-found result carries the SchichtId that was requested.
        if (dto == null)
            return RENRIZANotFound("Shift Definition", ("SchichtId", key));
        return Ok(dto);
    }

    /// <summary>
    /// Creates a new shift definition header.
    /// </summary>
    /// <returns>Shift Definition</returns>  
    [HttpPost]
    [RequirePermission("shift-definitions", AccessLevel.Write)]
    [ProducesResponseType(typeof(ShiftDefinitionDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<ShiftDefinitionDto>> Post([FromBody] ShiftDefinitionDto dto)
    {
        // The user is resolved first so that the repository receives both the header data and the
        // acting user.
        var currentUser = GetCurrentUser();
        var result = await shiftDefinitionsService.CreateAsync(dto, currentUser);
        // The SchichtId of the created result fills the key route value. For example, a header
        // created with SchichtId S1 gets a Location ending in ShiftDefinitions/S1.
        return CreatedAtAction(nameof(Get), new { key = result.SchichtId }, result);
    }

    /// <summary>
    /// Updates an existing shift definition header.
    /// </summary>
    /// <returns>Shift Definition</returns>  
    [HttpPut("{key}")]
    [RequirePermission("shift-definitions", AccessLevel.Write)]
    [ProducesResponseType(typeof(ShiftDefinitionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ShiftDefinitionDto>> Put([FromRoute] string key, [FromBody] ShiftDefinitionDto dto)
    {
        var currentUser = GetCurrentUser();
        // There is no null check here: the UpdateAsync result is wrapped in Ok directly.
        var result = await shiftDefinitionsService.UpdateAsync(key, dto, currentUser);
        return Ok(result);
    }

    /// <summary>
    /// Deletes a shift definition header.
    /// </summary>
    /// <returns>No Content</returns>  
    [HttpDelete("{key}")]
    [RequirePermission("shift-definitions", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Any conflict or missing-key outcome comes from DeleteAsync; when it completes normally,
        // the action answers 204 with no body.
        await shiftDefinitionsService.DeleteAsync(key);
        return NoContent();
    }
}
