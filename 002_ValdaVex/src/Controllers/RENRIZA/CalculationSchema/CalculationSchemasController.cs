/*
 * Manages calculation schemas keyed by string code: list, get, create, update and delete, plus a
 * usage lookup, copying a schema and restoring the standard schema. Every action needs read access
 * on calculation-schemas, and each one that changes data adds a write requirement. The plain CRUD
 * actions answer through Ok and CreatedAtAction. The usage, duplicate and restore actions instead
 * write JsonResult with the PascalCase options, which bypasses the default formatter. Get and Put
 * both carry OptimisticConcurrency for BEAS_PK_SCHEMA.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System;

namespace ValdaVex.Controllers.RENRIZA.CalculationSchema;

/// <summary>Calculation Schema yonetimi (list/get/create/update/delete + usage/duplicate/restore-standard).</summary>
[Route("api/renriza/CalculationSchemas")]
[Microsoft.AspNetCore.Http.Tags("Calculation Schemas")]
[RequirePermission("calculation-schemas", AccessLevel.Read)]
public class CalculationSchemasController(ICalculationSchemasRepository calculationSchemasService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<CalculationSchemaDto>), 200)]
    public ActionResult<IQueryable<CalculationSchemaDto>> Get()
    {
        return Ok(calculationSchemasService.Get());
    }

    /// <summary>
    /// Routing ranks a literal segment above a parameter, so GET
    /// api/renriza/CalculationSchemas/Usage reaches GetUsage and this action never receives Usage
    /// as a key.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_PK_SCHEMA")]
    [ProducesResponseType(typeof(CalculationSchemaDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<CalculationSchemaDto>> Get([FromRoute] string key)
    {
        var result = await calculationSchemasService.GetByKeyAsync(key);
        // A missing key gives the RENRIZA not-found response tagged CALCULATION_SCHEMA rather than a
        // null body.
        if (result == null) return RENRIZANotFound("CALCULATION_SCHEMA", key);
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [ProducesResponseType(typeof(CalculationSchemaDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<CalculationSchemaDto>> Post([FromBody] CalculationSchemaDto dto)
    {
        var result = await calculationSchemasService.CreateAsync(dto, GetCurrentUser());
        // The Location header points at the keyed Get and uses the new schema's Code as the route
        // key.
        return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
    }

    [HttpPut("{key}")]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_PK_SCHEMA")]
    [ProducesResponseType(typeof(CalculationSchemaDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<CalculationSchemaDto>> Put([FromRoute] string key, [FromBody] CalculationSchemaDto dto)
    {
        // No null check follows, so an unknown key is not turned into RENRIZANotFound here; the
        // repository result is returned as given.
        var result = await calculationSchemasService.UpdateAsync(key, dto, GetCurrentUser());
        return Ok(result);
    }

    [HttpDelete("{key}")]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The action answers 204 once the repository call completes; nothing here checks whether
        // the schema existed.
        await calculationSchemasService.DeleteAsync(key);
        return NoContent();
    }

    /// <summary>Semanin kullanimini doner.</summary>
    [HttpGet("Usage")]
    [ProducesResponseType(typeof(CalculationSchemaUsageDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<CalculationSchemaUsageDto>> GetUsage([FromQuery] string code)
    {
        // The code comes from the query string, not the route. No null check precedes the write,
        // so a null result is not turned into RENRIZANotFound here.
        var result = await calculationSchemasService.GetUsageAsync(code);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Semayi kopyalar.</summary>
    [HttpPost("Duplicate")]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [ProducesResponseType(typeof(CalculationSchemaDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<CalculationSchemaDto>> Duplicate([FromQuery] string code, [FromBody] CalculationSchemaDuplicateDto dto)
    {
        var result = await calculationSchemasService.DuplicateAsync(code, dto, GetCurrentUser());
        // The Location is set by hand because the action returns a JsonResult rather than
        // CreatedAtAction. EscapeDataString percent-encodes the code, so a code of A/B becomes
        // A%2FB and stays one path segment.
        Response.Headers.Location = "/api/renriza/CalculationSchemas/" + Uri.EscapeDataString(result.Code);
        // JsonResult answers 200 unless StatusCode is set, so 201 is set here to match the created
        // response.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    /// <summary>Standart semayi geri yukler.</summary>
    [HttpPost("RestoreStandard")]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [ProducesResponseType(typeof(CalculationSchemaDto), 200)]
    public async Task<ActionResult<CalculationSchemaDto>> RestoreStandard()
    {
        // The action takes no body and passes only the current user to the repository, which
        // returns the restored schema for writing.
        var result = await calculationSchemasService.RestoreStandardAsync(GetCurrentUser());
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
