/*
 * Exposes scrap tables under api/renriza/ScrapTables, keyed by their Code string, with every
 * action delegating to the injected scrap-tables repository. It shares the scrap-tables permission
 * with the scrap table values controller: Read at class level, and Write declared on create,
 * update and delete. A successful create answers 201 with a Location that points at the keyed Get.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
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
    /// OData-compatible flat query over scrap tables.
    /// </summary>
    /// <returns>Scrap Tables</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ScrapTableDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ScrapTableDto>> Get()
    {
        // The query goes out unenumerated and runs when the response is serialised.
        return Ok(scrapTablesService.Get());
    }

    /// <summary>
    /// Returns one scrap table by its Code key.
    /// </summary>
    /// <returns>Scrap Table</returns>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ScrapTableDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ScrapTableDto>> Get([FromRoute] string key)
    {
        var dto = await scrapTablesService.GetByKeyAsync(key);
        // A null lookup result becomes a not-found result that names the Code that was requested.
        if (dto == null)
            return RENRIZANotFound("Scrap Table", ("Code", key));
        return Ok(dto);
    }

    /// <summary>
    /// Creates a new scrap table.
    /// </summary>
    /// <returns>Scrap Table</returns>
    [HttpPost]
    [RequirePermission("scrap-tables", AccessLevel.Write)]
    [ProducesResponseType(typeof(ScrapTableDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ScrapTableDto>> Post([FromBody] ScrapTableDto dto)
    {
        // The caller's identity is resolved before the repository call and passed along with the
        // new record.
        var currentUser = GetCurrentUser();
        var result = await scrapTablesService.CreateAsync(dto, currentUser);
        // The Location is built from the Code of the returned result, not from the request body.
        // For example, a table with Code ST01 gives ScrapTables/ST01.
        return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
    }

    /// <summary>
    /// Updates an existing scrap table.
    /// </summary>
    /// <returns>Scrap Table</returns>
    [HttpPut("{key}")]
    [RequirePermission("scrap-tables", AccessLevel.Write)]
    [ProducesResponseType(typeof(ScrapTableDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ScrapTableDto>> Put([FromRoute] string key, [FromBody] ScrapTableDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route key and the body go separately to UpdateAsync. The controller does not compare
        // them, and it does not check the result before returning Ok.
        var result = await scrapTablesService.UpdateAsync(key, dto, currentUser);
        return Ok(result);
    }

    /// <summary>
    /// Deletes a scrap table.
    /// </summary>
    /// <returns>No Content</returns>
    [HttpDelete("{key}")]
    [RequirePermission("scrap-tables", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Returns 204 once DeleteAsync completes, and any exception thrown there propagates out of
        // this action.
        await scrapTablesService.DeleteAsync(key);
        return NoContent();
    }
}
