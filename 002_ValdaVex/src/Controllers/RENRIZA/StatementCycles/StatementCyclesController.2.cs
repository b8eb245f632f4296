/*
 * Manages statement cycles over REST: listing them, looking one up by code, creating, updating and
 * deleting them, and reading and setting which cycle code is active. The class declares the
 * statement-cycles View permission, and each writing action also declares Edit. Create and update
 * pass the user from GetCurrentUser to the repository. This controller only turns the repository's
 * results into HTTP responses, with no checks of its own beyond the not-found case in the single
 * lookup.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.StatementCycles;

[Route("api/renriza/StatementCycles")]
[Tags("Statement Cycles")]
[RequirePermission("statement-cycles", AccessLevel.View)]
public class StatementCyclesController : BaseODataController
{
    private readonly IStatementCyclesRepository statementCyclesService;

    public StatementCyclesController(IStatementCyclesRepository statementCyclesService)
    {
        this.statementCyclesService = statementCyclesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<StatementCycleDto>), 200)]
    public ActionResult<IQueryable<StatementCycleDto>> Get()
    {
        return Ok(statementCyclesService.Get());
    }

    /// <summary>
    /// Literal route segments outrank parameters, so GET active reaches GetActive, not this action.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(StatementCycleDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<StatementCycleDto>> Get([FromRoute] string key)
    {
        var cycle = await statementCyclesService.GetByKeyAsync(key);

        // A null result becomes the shared not-found response, naming the entity and the Code that
        // was requested.
        if (cycle == null)
            return RENRIZANotFound("Statement Cycle", ("Code", (object)key));

        return Ok(cycle);
    }

    [HttpPost]
    [RequirePermission("statement-cycles", AccessLevel.Edit)]
    [ProducesResponseType(typeof(StatementCycleDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<StatementCycleDto>> Post([FromBody] StatementCycleDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await statementCyclesService.CreateAsync(dto, currentUser);
        // CreatedAtAction targets the Get overload whose route takes key, so the Location header
        // ends in the Code returned by the repository, which may differ from the Code that was
        // sent in.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("statement-cycles", AccessLevel.Edit)]
    [ProducesResponseType(typeof(StatementCycleDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<StatementCycleDto>> Put(
        [FromRoute] string key,
        [FromBody] StatementCycleDto dto)
    {
        var currentUser = GetCurrentUser();
        var updated = await statementCyclesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("statement-cycles", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await statementCyclesService.DeleteAsync(key);
        return NoContent();
    }

    [HttpGet("active")]
    [ProducesResponseType(typeof(object), 200)]
    public async Task<ActionResult> GetActive()
    {
        var code = await statementCyclesService.GetActiveCodeAsync();
        // The code is wrapped in an anonymous object so the body is a JSON object with one
        // property rather than a bare string.
        return Ok(new { ActiveStatementCycleCode = code });
    }

    [HttpPut("active/{code}")]
    [RequirePermission("statement-cycles", AccessLevel.Edit)]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> SetActive([FromRoute] string code)
    {
        await statementCyclesService.SetActiveCodeAsync(code);
        // Echoes the requested code back rather than reading it again from the repository.
        return Ok(new { ActiveStatementCycleCode = code });
    }
}
