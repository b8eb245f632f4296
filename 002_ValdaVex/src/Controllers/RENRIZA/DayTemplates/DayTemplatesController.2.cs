/*
 * Provides create, read, update and delete over day templates, with each action delegating to the
 * repository and wrapping its outcome in an HTTP result. Reads need the class-level
 * "day-templates" permission, while POST, PUT and DELETE also declare Write access on it. Writes
 * pass the user from GetCurrentUser into the repository together with the payload.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.DayTemplates;

[Route("api/renriza/DayTemplates")]
[Tags("Day Templates")]
[RequirePermission("day-templates")]
public class DayTemplatesController : BaseODataController
{
    private readonly IDayTemplatesRepository dayTemplatesService;

    public DayTemplatesController(IDayTemplatesRepository dayTemplatesService)
    {
        this.dayTemplatesService = dayTemplatesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<DayTemplateDto>), 200)]
    public ActionResult<IQueryable<DayTemplateDto>> Get()
    {
        return this.Ok(this.dayTemplatesService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(DayTemplateDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<DayTemplateDto>> Get([FromRoute] string key)
    {
        var result = await this.dayTemplatesService.GetByKeyAsync(key);
        // A missing template yields a not-found reply that names the key as "TagmusterId".
        if (result == null)
            return RENRIZANotFound("Day Template", ("TagmusterId", key));
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("day-templates", AccessLevel.Write)]
    [ProducesResponseType(typeof(DayTemplateDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<DayTemplateDto>> Post([FromBody] DayTemplateDto dto)
    {
        var user = this.GetCurrentUser();
        var created = await this.dayTemplatesService.CreateAsync(dto, user);
        // nameof(Get) matches both Get overloads; supplying the key route value steers the
        // Location header to the keyed GET, using the TagmusterId read from the created record
        // rather than from the request body.
        return CreatedAtAction(nameof(Get), new { key = created.TagmusterId }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("day-templates", AccessLevel.Write)]
    [ProducesResponseType(typeof(DayTemplateDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<DayTemplateDto>> Put([FromRoute] string key, [FromBody] DayTemplateDto dto)
    {
        var user = this.GetCurrentUser();
        var updated = await this.dayTemplatesService.UpdateAsync(key, dto, user);
        // There is no null check here: whatever UpdateAsync returns is sent with 200.
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("day-templates", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The reply is 204 once DeleteAsync completes; the controller inspects no result from it.
        await this.dayTemplatesService.DeleteAsync(key);
        return NoContent();
    }
}
