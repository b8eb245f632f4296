/*
 * Manages the values of scrap tables, each identified by a scrap table code together with a
 * numeric From value. The list read returns the repository query as is. The single read filters
 * that same query in the controller rather than asking the repository for a key lookup. Create,
 * update and delete take both key parts from the route, create and update also pass the current
 * user, and all three need the scrap-tables Edit permission in addition to Read.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.ScrapTables;

[Route("api/renriza/ScrapTableValues")]
[Tags("Scrap Table Values")]
[RequirePermission("scrap-tables", AccessLevel.Read)]
public class ScrapTableValuesController : BaseODataController
{
    private readonly IScrapTableValuesRepository scrapTableValuesService;

    public ScrapTableValuesController(IScrapTableValuesRepository scrapTableValuesService)
    {
        this.scrapTableValuesService = scrapTableValuesService;
    }

    /// <summary>
    /// Consulta todos los valores de tablas de desechos
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ScrapTableValueDto>), 200)]
    public ActionResult<IQueryable<ScrapTableValueDto>> Get()
    {
        return Ok(scrapTableValuesService.Get());
    }

    /// <summary>
    /// Obtiene un valor de tabla de desechos mediante clave compuesta
    /// </summary>
    /// <param name="keyScrapTableCode"></param>
    /// <param name="keyFrom"></param>
    /// <returns></returns>
    [HttpGet("{keyScrapTableCode}/{keyFrom}")]
    [ProducesResponseType(typeof(ScrapTableValueDto), 200)]
    [ProducesResponseType(404)]
    public ActionResult<ScrapTableValueDto> Get([FromRoute] string keyScrapTableCode, [FromRoute] double keyFrom)
    {
        // Matching is exact on both parts, so a From of 0.5 in the route finds only a row whose
        // stored From equals 0.5 as a double. With no ordering, FirstOrDefault takes whichever
        // match the query yields first. AsNoTracking keeps EF Core from tracking the returned row,
        // and the query runs synchronously.
        var result = scrapTableValuesService.Get()
                         .AsNoTracking()
                         .FirstOrDefault(x => x.ScrapTableCode == keyScrapTableCode && x.From == keyFrom);
        // The not-found result carries both key parts, so the caller sees which code and From
        // value were missing.
        return result is null ? RENRIZANotFound("SCRAP_TABLE_VALUE", keyScrapTableCode, keyFrom) : Ok(result);
    }

    /// <summary>
    /// Crea un nuevo valor de tabla de desechos
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [RequirePermission("scrap-tables", AccessLevel.Edit)]
    [ProducesResponseType(typeof(ScrapTableValueDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ScrapTableValueDto>> Post([FromBody] ScrapTableValueDto dto)
    {
        var currentUser = GetCurrentUser();
        var result = await scrapTableValuesService.CreateAsync(dto, currentUser);
        // The anonymous object's property names must match the two route parameters of the
        // composite-key Get so that the Location link resolves.
        return CreatedAtAction("Get", new { keyScrapTableCode = result.ScrapTableCode, keyFrom = result.From }, result);
    }

    /// <summary>
    /// Actualiza un valor de tabla de desechos
    /// </summary>
    /// <returns></returns>
    [HttpPut("{keyScrapTableCode}/{keyFrom}")]
    [RequirePermission("scrap-tables", AccessLevel.Edit)]
    [ProducesResponseType(typeof(ScrapTableValueDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ScrapTableValueDto>> Put([FromRoute] string keyScrapTableCode, [FromRoute] double keyFrom, [FromBody] ScrapTableValueDto dto)
    {
        var currentUser = GetCurrentUser();
        var result = await scrapTableValuesService.UpdateAsync(keyScrapTableCode, keyFrom, dto, currentUser);
        return Ok(result);
    }

    /// <summary>
    /// Elimina un valor de tabla de desechos
    /// </summary>
    /// <returns></returns>
    [HttpDelete("{keyScrapTableCode}/{keyFrom}")]
    [RequirePermission("scrap-tables", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string keyScrapTableCode, [FromRoute] double keyFrom)
    {
        // Both key parts are required. Nothing about the deleted row is returned, only 204.
        await scrapTableValuesService.DeleteAsync(keyScrapTableCode, keyFrom);
        return NoContent();
    }
}
