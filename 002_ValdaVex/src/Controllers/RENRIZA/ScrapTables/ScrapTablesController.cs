/*
 * Manages scrap table headers by string code through a list, a read by key, and create, update and
 * delete, each forwarded to the injected scrap tables repository. Reads need the scrap-tables Read
 * permission, and writes add Edit. The by-key read and the update carry the same
 * OptimisticConcurrency arguments. Through Including, those arguments give the filter the value
 * table keyed by ScrapTableCode as well as the header table.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ScrapTables;

[Route("api/renriza/ScrapTables")]
[Tags("Scrap Tables")]
[RequirePermission("scrap-tables", AccessLevel.Read)]
public class ScrapTablesController : BaseODataController
{
    private readonly IScrapTablesRepository scrapTablesService;

    public ScrapTablesController(IScrapTablesRepository scrapTablesService)
    {
        this.scrapTablesService = scrapTablesService;
    }

    /// <summary>
    /// Lista todas las tablas de desechos
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ScrapTableDto>), 200)]
    public ActionResult<IQueryable<ScrapTableDto>> Get()
    {
        return Ok(scrapTablesService.Get());
    }

    /// <summary>
    /// Obtiene una tabla de desechos por clave
    /// </summary>
    /// <returns></returns>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_VERSCHNITT", Including = new[] { "BEAS_VERSCHNITT_WERTE(ScrapTableCode)" })]
    [ProducesResponseType(typeof(ScrapTableDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ScrapTableDto>> Get([FromRoute] string key)
    {
        var result = await scrapTablesService.GetByKeyAsync(key);
        // A null result maps to the SCRAP_TABLE not-found response with the key.
        return result is null ? RENRIZANotFound("SCRAP_TABLE", key) : Ok(result);
    }

    /// <summary>
    /// Crea una nueva tabla de desechos
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    [RequirePermission("scrap-tables", AccessLevel.Edit)]
    [ProducesResponseType(typeof(ScrapTableDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ScrapTableDto>> Post([FromBody] ScrapTableDto dto)
    {
        var currentUser = GetCurrentUser();
        var result = await scrapTablesService.CreateAsync(dto, currentUser);
        // The created table's Code fills the key route value, so the Location header points at the
        // by-key Get for that code.
        return CreatedAtAction("Get", new { key = result.Code }, result);
    }

    /// <summary>
    /// Actualiza una tabla de desechos
    /// </summary>
    /// <returns></returns>
    [HttpPut("{key}")]
    [RequirePermission("scrap-tables", AccessLevel.Edit)]
    [OptimisticConcurrency("BEAS_VERSCHNITT", Including = new[] { "BEAS_VERSCHNITT_WERTE(ScrapTableCode)" })]
    [ProducesResponseType(typeof(ScrapTableDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ScrapTableDto>> Put([FromRoute] string key, [FromBody] ScrapTableDto dto)
    {
        var currentUser = GetCurrentUser();
        var result = await scrapTablesService.UpdateAsync(key, dto, currentUser);
        // There is no null check here; whatever UpdateAsync returns is sent with 200.
        return Ok(result);
    }

    /// <summary>
    /// Elimina una tabla de desechos
    /// </summary>
    /// <returns></returns>
    [HttpDelete("{key}")]
    [RequirePermission("scrap-tables", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await scrapTablesService.DeleteAsync(key);
        return NoContent();
    }
}
