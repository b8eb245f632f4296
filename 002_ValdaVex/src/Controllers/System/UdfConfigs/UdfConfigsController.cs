using System;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Serialization;
using ValdaVex.Infrastructure.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValdaVex.Controllers.System.UdfConfigs;

/// <summary>
/// UDF (User-Defined Field) configuration API.
/// UDF fields store user-defined metadata for supported documents, masters, and form groups.
/// Reading requires admin.udf-config (read-only); managing requires admin.udf-config (full control).
/// </summary>
[Route("api/system/UdfConfigs")]
[Tags("UDF Configuration")]
[RequirePermission("admin.udf-config", AccessLevel.ReadOnly)]
public class UdfConfigsController : BaseODataController
{
    /// <summary>
    /// Reads need admin.udf-config read-only from the class attribute; write endpoints additionally
    /// demand full control.
    /// </summary>
    private readonly IUdfConfigsRepository udfConfigsService;

    /// <summary>
    /// Creates a UDF configuration controller.
    /// </summary>
    public UdfConfigsController(IUdfConfigsRepository udfConfigsService)
    {
        this.udfConfigsService = udfConfigsService;
    }

    /// <summary>
    /// Gets all UDF configurations.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<UdfConfigDto>), 200)]
    public ActionResult<IQueryable<UdfConfigDto>> Get()
    {
        return Ok(udfConfigsService.Get());
    }

    /// <summary>
    /// Gets UDF configurations for a specific entity.
    /// </summary>
    [HttpGet("entity/{entityName}")]
    [ProducesResponseType(typeof(List<UdfConfigDto>), 200)]
    public async Task<ActionResult> GetByEntity([FromRoute] string entityName, CancellationToken ct)
    {
        var configs = await udfConfigsService.GetByEntityAsync(entityName, ct);
        return new JsonResult(configs, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Lists every configured entity with its configured/visible counts.
    /// </summary>
    [HttpGet("summary")]
    [ProducesResponseType(typeof(List<UdfConfigSummaryDto>), 200)]
    public ActionResult GetSummary()
    {
        // ToList loads every configuration into memory before grouping, so the grouping and counts
        // run in process, not in the query.
        var summary = udfConfigsService.Get()
            .ToList()
            .GroupBy(x => x.EntityName)
            .Select(g => new UdfConfigSummaryDto
            {
                EntityName = g.Key,
                // A row counts as configured when it has a non-blank Label.
                ConfiguredCount = g.Count(x => !string.IsNullOrWhiteSpace(x.Label)),
                VisibleCount = g.Count(x => x.Visible == 1)
            })
            .ToList();

        return new JsonResult(summary, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Gets UDF configuration by key.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(UdfConfigDto), 200)]
    [ProducesResponseType(404)]
    public ActionResult<UdfConfigDto> Get([FromRoute] string key)
    {
        // The Code match is an exact comparison on key, with no trimming.
        var udfConfig = udfConfigsService.Get()
        .FirstOrDefault(x => x.Code == key);

        // An absent code gives 404 tagged "UDF_CONFIG" with the requested key.
        if (udfConfig == null)
        {
            return RENRIZANotFound("UDF_CONFIG", key);
        }

        return Ok(udfConfig);
    }

    /// <summary>
    /// Posts a new UDF configuration.
    /// </summary>
    [HttpPost]
    [RequirePermission("admin.udf-config", AccessLevel.FullControl)]
    [ProducesResponseType(typeof(UdfConfigDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] UdfConfigDto dto)
    {
        var udfConfig = await udfConfigsService.CreateAsync(dto);
        // A create answers 201, not 200.
        return new JsonResult(udfConfig, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    /// <summary>
    /// Edits an existing UDF configuration.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("admin.udf-config", AccessLevel.FullControl)]
    [ProducesResponseType(typeof(UdfConfigDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromRoute] string key, [FromBody] UdfConfigDto dto)
    {
        var udfConfig = await udfConfigsService.UpdateAsync(key, dto);
        return new JsonResult(udfConfig, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Deletes a UDF configuration.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("admin.udf-config", AccessLevel.FullControl)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await udfConfigsService.DeleteAsync(key);
        return NoContent();
    }

    /// <summary>
    /// Saves multiple UDF configurations at once.
    /// </summary>
    [HttpPost("batch/{entityName}")]
    [RequirePermission("admin.udf-config", AccessLevel.FullControl)]
    [ProducesResponseType(typeof(List<UdfConfigDto>), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> BatchSave(
        [FromRoute] string entityName,
        [FromBody] IEnumerable<UdfConfigDto> configs)
    {
        // The entity comes from the route; every configuration in the body is saved against it in
        // one call.
        var result = await udfConfigsService.BatchSaveAsync(entityName, configs);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
