using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PeriodRules;

/// <summary>
/// CRUD endpoints for Period Rules (Stundenregeln)
/// </summary>
[Route("api/renriza/PeriodRules")]
[Tags("Period Rules")]
[RequirePermission("period-rules", AccessLevel.Read)]
public class PeriodRulesController : BaseODataController
{
    private readonly IPeriodRulesRepository periodRulesService;

    public PeriodRulesController(IPeriodRulesRepository periodRulesService)
    {
        this.periodRulesService = periodRulesService;
    }

    /// <summary>
    /// Gets all period rules
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PeriodRuleDto>), 200)]
    public ActionResult<IQueryable<PeriodRuleDto>> Get()
    {
        // The query is handed back unexecuted, which lets OData query options narrow it before any
        // rows are read.
        return Ok(periodRulesService.Get());
    }

    /// <summary>
    /// Gets a specific period rule by rule code
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_STUNDENREGEL")]
    [ProducesResponseType(typeof(PeriodRuleDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PeriodRuleDto>> Get([FromRoute] string key)
    {
        var periodRule = await periodRulesService.GetByKeyAsync(key);

        if (periodRule == null)
        {
            // The error code PERIOD_RULE and the key feed the shared not-found format used across
            // RENRIZA controllers.
            return RENRIZANotFound("PERIOD_RULE", key);
        }

        return Ok(periodRule);
    }

    /// <summary>
    /// Creates a new period rule
    /// </summary>
    [HttpPost]
    [RequirePermission("period-rules", AccessLevel.Write)]
    [ProducesResponseType(typeof(PeriodRuleDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<PeriodRuleDto>> Post([FromBody] PeriodRuleDto dto)
    {
        var username = GetCurrentUser();
        var created = await periodRulesService.CreateAsync(dto, username);
        // The created rule is addressed by StdRglId from the stored result, not from the request
        // body.
        return CreatedAtAction(nameof(Get), new { key = created.StdRglId }, created);
    }

    /// <summary>
    /// Updates an existing period rule
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("period-rules", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_STUNDENREGEL")]
    [ProducesResponseType(typeof(PeriodRuleDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PeriodRuleDto>> Put([FromRoute] string key, [FromBody] PeriodRuleDto dto)
    {
        var username = GetCurrentUser();
        // The username goes with the update, so the repository can record who made the change.
        var updated = await periodRulesService.UpdateAsync(key, dto, username);
        return Ok(updated);
    }

    /// <summary>
    /// Deletes a period rule by rule code
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("period-rules", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await periodRulesService.DeleteAsync(key);
        return NoContent();
    }
}
