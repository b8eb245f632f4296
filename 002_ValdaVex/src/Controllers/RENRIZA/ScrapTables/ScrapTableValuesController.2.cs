/*
 * Exposes scrap table values under api/renriza/ScrapTableValues. Each value is identified by a
 * composite key of a ScrapTableCode string and a From number, which appear as two route segments.
 * The flat query, create, update and delete go through the injected scrap-table-values repository,
 * while the single-record read filters that repository's query itself. Reads need Read on
 * scrap-tables, and the write actions also declare Write.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
namespace ValdaVex.Controllers.RENRIZA.ScrapTables;

[Route("api/renriza/ScrapTableValues")]
[Tags("Scrap Table Values")]
[RequirePermission("scrap-tables", AccessLevel.Read)]
public class ScrapTableValuesController : BaseODataController
{
    /// <summary>
    /// Shared by every action. The keyed read uses its Get query rather than a keyed lookup method.
    /// </summary>
    private readonly IScrapTableValuesRepository scrapTableValuesService;

    public ScrapTableValuesController(IScrapTableValuesRepository scrapTableValuesService)
    {
        this.scrapTableValuesService = scrapTableValuesService;
    }

    /// <summary>
    /// OData-compatible flat query over scrap table values.
    /// </summary>
    /// <returns>Scrap Table Values</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ScrapTableValueDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ScrapTableValueDto>> Get()
    {
        // Passed to Ok as an unenumerated query, which is executed when the response is
        // serialised.
        return Ok(scrapTableValuesService.Get());
    }

    /// <summary>
    /// Returns one scrap table value by its composite key (ScrapTableCode/From).
    /// </summary>
    /// <returns>Scrap Table Value</returns>
    [HttpGet("{keyScrapTableCode}/{keyFrom}")]
    [ProducesResponseType(typeof(ScrapTableValueDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<ScrapTableValueDto> Get([FromRoute] string keyScrapTableCode, [FromRoute] double keyFrom)
    {
        // Filters the repository query directly and runs it synchronously with FirstOrDefault, and
        // AsNoTracking keeps Entity Framework Core from tracking the row that is only read. For
        // example, ScrapTableValues/ST01/2.5 matches only where ScrapTableCode is ST01 and From
        // equals 2.5 exactly, because the comparison is plain double equality.
        var dto = scrapTableValuesService.Get()
            .AsNoTracking()
            .FirstOrDefault(x => x.ScrapTableCode == keyScrapTableCode && x.From == keyFrom);
        // Both key parts go into the not-found result, so the response names the exact pair that
        // was missing.
        if (dto == null)
            return RENRIZANotFound("Scrap Table Value", ("ScrapTableCode", keyScrapTableCode), ("From", keyFrom));
        return Ok(dto);
    }

    /// <summary>
    /// Creates a new scrap table value.
    /// </summary>
    /// <returns>Scrap Table Value</returns>
    [HttpPost]
    [RequirePermission("scrap-tables", AccessLevel.Write)]
    [ProducesResponseType(typeof(ScrapTableValueDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ScrapTableValueDto>> Post([FromBody] ScrapTableValueDto dto)
    {
        var currentUser = GetCurrentUser();
        var result = await scrapTableValuesService.CreateAsync(dto, currentUser);
        // Both route values must be supplied for CreatedAtAction to select the two-segment Get. A
        // value with ScrapTableCode ST01 and From 10 gives a Location ending in
        // ScrapTableValues/ST01/10.
        return CreatedAtAction(nameof(Get), new { keyScrapTableCode = result.ScrapTableCode, keyFrom = result.From }, result);
    }

    /// <summary>
    /// Updates an existing scrap table value.
    /// </summary>
    /// <returns>Scrap Table Value</returns>
    [HttpPut("{keyScrapTableCode}/{keyFrom}")]
    [RequirePermission("scrap-tables", AccessLevel.Write)]
    [ProducesResponseType(typeof(ScrapTableValueDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ScrapTableValueDto>> Put([FromRoute] string keyScrapTableCode, [FromRoute] double keyFrom, [FromBody] ScrapTableValueDto dto)
    {
        var currentUser = GetCurrentUser();
        // Both key parts from the route are passed alongside the body, and the result is returned
        // as-is with no null check.
        var result = await scrapTableValuesService.UpdateAsync(keyScrapTableCode, keyFrom, dto, currentUser);
        return Ok(result);
    }

    /// <summary>
    /// Deletes a scrap table value.
    /// </summary>
    /// <returns>No Content</returns>
    [HttpDelete("{keyScrapTableCode}/{keyFrom}")]
    [RequirePermission("scrap-tables", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string keyScrapTableCode, [FromRoute] double keyFrom)
    {
        // Deletion is addressed by the same key pair, and the 204 follows only after DeleteAsync
        // completes.
        await scrapTableValuesService.DeleteAsync(keyScrapTableCode, keyFrom);
        return NoContent();
    }
}
