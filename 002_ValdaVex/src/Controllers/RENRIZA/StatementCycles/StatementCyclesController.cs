/*
 * Manages statement cycles as a read/write resource keyed by Code, plus an active cycle code that
 * can be read and set separately. Each action forwards to the repository. A null lookup becomes a
 * not-found response, creation answers 201 pointing at the new Code, and update and delete return
 * the repository's result or no content. Read on "statement-cycles" is required throughout, and
 * Write is added for every change, including setting the active code.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.StatementCycles;

/// <summary>
/// StatementCyclesController - RENRIZA API controller.
/// Route: /api/renriza/StatementCycles
/// </summary>
[Route("api/renriza/StatementCycles")]
[Tags("Statement Cycles")]
[RequirePermission("statement-cycles", AccessLevel.Read)]
public class StatementCyclesController : BaseODataController
{
    private readonly IStatementCyclesRepository _statementCyclesService;

    public StatementCyclesController(IStatementCyclesRepository statementCyclesService)
    {
        _statementCyclesService = statementCyclesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<StatementCycleDto>), 200)]
    public ActionResult<IQueryable<StatementCycleDto>> Get()
    {
        return Ok(_statementCyclesService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_ABRBEREICH")]
    [ProducesResponseType(typeof(StatementCycleDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<StatementCycleDto>> Get([FromRoute] string key)
    {
        var dto = await _statementCyclesService.GetByKeyAsync(key);
        // Not-found is reported under the "STATEMENT_CYCLE" tag with the requested key.
        if (dto == null) return RENRIZANotFound("STATEMENT_CYCLE", key);
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("statement-cycles", AccessLevel.Write)]
    [ProducesResponseType(typeof(StatementCycleDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<StatementCycleDto>> Post([FromBody] StatementCycleDto dto)
    {
        var username = GetCurrentUser();
        var created = await _statementCyclesService.CreateAsync(dto, username);
        // Resolves to the Get(string key) overload, so the location ends in the created record's
        // Code.
        return CreatedAtAction("Get", new { key = created.Code }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("statement-cycles", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_ABRBEREICH")]
    [ProducesResponseType(typeof(StatementCycleDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<StatementCycleDto>> Put([FromRoute] string key, [FromBody] StatementCycleDto dto)
    {
        var username = GetCurrentUser();
        // The route key and the body are passed separately, and nothing here checks that they
        // agree.
        var updated = await _statementCyclesService.UpdateAsync(key, dto, username);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("statement-cycles", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await _statementCyclesService.DeleteAsync(key);
        return NoContent();
    }

    /// <summary>
    /// The literal segment outranks the {key} parameter in routing. So GET
    /// api/renriza/StatementCycles/active reaches this action instead of looking up a cycle whose
    /// code is "active".
    /// </summary>
    [HttpGet("active")]
    [ProducesResponseType(typeof(object), 200)]
    public async Task<ActionResult> GetActive()
    {
        var code = await _statementCyclesService.GetActiveCodeAsync();
        // Wrapped in an anonymous object so the body is a JSON object with a single code property.
        return Ok(new { code });
    }

    [HttpPut("active/{code}")]
    [RequirePermission("statement-cycles", AccessLevel.Write)]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> SetActive([FromRoute] string code)
    {
        await _statementCyclesService.SetActiveCodeAsync(code);
        // Echoes the route value, not anything returned by the repository.
        return Ok(new { code });
    }
}
