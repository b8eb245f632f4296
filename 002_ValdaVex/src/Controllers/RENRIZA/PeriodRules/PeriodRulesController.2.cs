/*
 * Serves period rules under api/renriza/PeriodRules with the same five actions and repository
 * pass-through pattern as the overhead cost controller, keyed by a string that the DTO holds as
 * StdRglId. The class grants reads on period-rules at Read level, while Post, Put and Delete also
 * require ReadWrite on it. Write actions pass the DTO plus the user from GetCurrentUser to the
 * repository.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.PeriodRules;

/// <summary>
/// Controller for Period Rule management
/// </summary>
[Route("api/renriza/PeriodRules")]
[Tags("Period Rules")]
[RequirePermission("period-rules", AccessLevel.Read)]
public class PeriodRulesController : BaseODataController
{
    /// <summary>
    /// The only dependency and the only state; each action calls exactly one of its methods.
    /// </summary>
    private readonly IPeriodRulesRepository periodRulesService;

    public PeriodRulesController(
        IPeriodRulesRepository periodRulesService)
    {
        this.periodRulesService = periodRulesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.PeriodRule.PeriodRuleDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<BeasBusiness.Models.PeriodRule.PeriodRuleDto>> Get()
    {
        return Ok(periodRulesService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(BeasBusiness.Models.PeriodRule.PeriodRuleDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.PeriodRule.PeriodRuleDto>> Get([FromRoute] string key)
    {
        var rule = await periodRulesService.GetByKeyAsync(key);

        // A null rule yields a not-found that labels the key StdRglId and echoes the requested
        // value, so a request for key ABC reports StdRglId ABC.
        if (rule == null)
            return RENRIZANotFound("Period Rule", ("StdRglId", key));

        return Ok(rule);
    }

    [HttpPost]
    [RequirePermission("period-rules", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(BeasBusiness.Models.PeriodRule.PeriodRuleDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<BeasBusiness.Models.PeriodRule.PeriodRuleDto>> Post([FromBody] BeasBusiness.Models.PeriodRule.PeriodRuleDto dto)
    {
        var user = GetCurrentUser();
        var created = await periodRulesService.CreateAsync(dto, user);
        // The key route value comes from the created DTO, not the request body, so if the
        // repository assigns or changes StdRglId the Location header follows the stored value.
        return CreatedAtAction(nameof(Get), new { key = created.StdRglId }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("period-rules", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(BeasBusiness.Models.PeriodRule.PeriodRuleDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.PeriodRule.PeriodRuleDto>> Put([FromRoute] string key, [FromBody] BeasBusiness.Models.PeriodRule.PeriodRuleDto dto)
    {
        var user = GetCurrentUser();
        var updated = await periodRulesService.UpdateAsync(key, dto, user);
        // Returns 200 with the repository's result; this action adds no not-found check of its
        // own.
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("period-rules", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Unlike overhead cost deletion this action also declares 409, but like the other
        // attributes that only documents the response and nothing here raises it.
        await periodRulesService.DeleteAsync(key);
        return NoContent();
    }
}
