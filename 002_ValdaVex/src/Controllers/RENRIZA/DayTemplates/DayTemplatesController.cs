/*
 * Provides create, read, update and delete for day templates at api/renriza/DayTemplates, with
 * each action delegating to the injected repository. The class requires Read on "day-templates",
 * and the three writing actions add Write on the same name. Create and update pass the user from
 * GetCurrentUser to the repository; delete does not. The keyed Get and Put share an
 * OptimisticConcurrency filter naming "BEAS_TAGMUSTER", so keep both arguments identical when
 * changing either.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.DayTemplates;

[Route("api/renriza/DayTemplates")]
[Tags("Day Templates")]
[RequirePermission("day-templates", AccessLevel.Read)]
public class DayTemplatesController : BaseODataController
{
    private readonly IDayTemplatesRepository _dayTemplatesService;

    public DayTemplatesController(IDayTemplatesRepository dayTemplatesService)
    {
        _dayTemplatesService = dayTemplatesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<DayTemplateDto>), 200)]
    public ActionResult<IQueryable<DayTemplateDto>> Get()
    {
        return Ok(_dayTemplatesService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_TAGMUSTER")]
    [ProducesResponseType(typeof(DayTemplateDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<DayTemplateDto>> Get([FromRoute] string key)
    {
        var result = await _dayTemplatesService.GetByKeyAsync(key);
        // Null is the only not-found case; RENRIZANotFound receives "DAY_TEMPLATE" and the route
        // key.
        if (result == null)
        {
            return RENRIZANotFound("DAY_TEMPLATE", key);
        }
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("day-templates", AccessLevel.Write)]
    [ProducesResponseType(typeof(DayTemplateDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<DayTemplateDto>> Post([FromBody] DayTemplateDto dto)
    {
        var user = GetCurrentUser();
        var result = await _dayTemplatesService.CreateAsync(dto, user);
        // The Location header routes the created template's TagmusterId to the keyed Get, so a
        // TagmusterId of "T1" yields .../DayTemplates/T1.
        return CreatedAtAction(nameof(Get), new { key = result.TagmusterId }, result);
    }

    [HttpPut("{key}")]
    [RequirePermission("day-templates", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_TAGMUSTER")]
    [ProducesResponseType(typeof(DayTemplateDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<DayTemplateDto>> Put([FromRoute] string key, [FromBody] DayTemplateDto dto)
    {
        var user = GetCurrentUser();
        var result = await _dayTemplatesService.UpdateAsync(key, dto, user);
        return Ok(result);
    }

    [HttpDelete("{key}")]
    [RequirePermission("day-templates", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // This body only ever returns 204; the declared 404 and 409 do not arise in the action
        // itself.
        await _dayTemplatesService.DeleteAsync(key);
        return NoContent();
    }
}
