/*
 * Provides create, read, update and delete for expiration definitions at
 * api/renriza/ExpirationDefinitions, delegating each action to the injected repository. The class
 * requires Read on "expiration-definitions", and the writing actions add Write on the same name.
 * Unlike the day-template controller, no current user is passed to the repository on create or
 * update. The keyed Get and Put share an OptimisticConcurrency filter naming
 * "BEAS_EXPIRATION_DEF".
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ExpirationDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ExpirationDefinitions;

[Route("api/renriza/ExpirationDefinitions")]
[Tags("Expiration Definitions")]
[RequirePermission("expiration-definitions", AccessLevel.Read)]
public class ExpirationDefinitionsController : BaseODataController
{
    private readonly IExpirationDefinitionsRepository _expirationDefinitionsService;

    public ExpirationDefinitionsController(IExpirationDefinitionsRepository expirationDefinitionsService)
    {
        _expirationDefinitionsService = expirationDefinitionsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ExpirationDefinitionDto>), 200)]
    public ActionResult<IQueryable<ExpirationDefinitionDto>> Get()
    {
        return Ok(_expirationDefinitionsService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_EXPIRATION_DEF")]
    [ProducesResponseType(typeof(ExpirationDefinitionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ExpirationDefinitionDto>> Get([FromRoute] string key)
    {
        var result = await _expirationDefinitionsService.GetByKeyAsync(key);
        if (result == null)
        {
            // RENRIZANotFound gets the label "EXPIRATION_DEFINITION" and the route key when the
            // lookup returns null.
            return RENRIZANotFound("EXPIRATION_DEFINITION", key);
        }
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("expiration-definitions", AccessLevel.Write)]
    [ProducesResponseType(typeof(ExpirationDefinitionDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<ExpirationDefinitionDto>> Post([FromBody] ExpirationDefinitionDto dto)
    {
        var result = await _expirationDefinitionsService.CreateAsync(dto);
        // The Location header routes the created Code to the keyed Get, so a Code of "E1" gives
        // .../ExpirationDefinitions/E1.
        return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
    }

    [HttpPut("{key}")]
    [RequirePermission("expiration-definitions", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_EXPIRATION_DEF")]
    [ProducesResponseType(typeof(ExpirationDefinitionDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ExpirationDefinitionDto>> Put([FromRoute] string key, [FromBody] ExpirationDefinitionDto dto)
    {
        // The route key and the body are both handed over; this action does not compare the body's
        // own Code with the key.
        var result = await _expirationDefinitionsService.UpdateAsync(key, dto);
        return Ok(result);
    }

    [HttpDelete("{key}")]
    [RequirePermission("expiration-definitions", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await _expirationDefinitionsService.DeleteAsync(key);
        // This body only ever returns 204; the declared 404 does not arise in the action itself.
        return NoContent();
    }
}
