/*
 * Serves HTTP endpoints for the lines of a warehouse rule, each line addressed by the three-part
 * key code, type and lineId in the query string. Every action passes its arguments straight to the
 * injected lines repository and only shapes the reply. The list goes through Ok, single items and
 * write results are written with the PascalCase JSON options, and delete and reorder answer 204.
 * Write actions also pass the caller from GetCurrentUser to the repository.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WarehouseRuleLines;

/// <summary>
/// View is required on the class, while each action that changes data adds its own Edit requirement
/// on the same permission name.
/// </summary>
[Route("api/renriza/WarehouseRuleLines")]
[Tags("Warehouse Rule Lines")]
[RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.View)] // Quyền xem data phương pháp xuất kho
public class WarehouseRuleLinesController : BaseODataController
{
    private readonly IWarehouseRuleLinesRepository warehouseRuleLinesService;

    public WarehouseRuleLinesController(IWarehouseRuleLinesRepository warehouseRuleLinesService)
    {
        this.warehouseRuleLinesService = warehouseRuleLinesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WarehouseRuleLineDto>), 200)]
    public ActionResult<IQueryable<WarehouseRuleLineDto>> Get()
    {
        // The queryable is returned unmaterialized, so it is enumerated only when the response is
        // written.
        return Ok(warehouseRuleLinesService.Get());
    }

    /// <summary>
    /// The key names given to the concurrency filter are the same strings as this action's query
    /// parameters, and Put lists the same table name and keys.
    /// </summary>
    [HttpGet("by-key")]
    [OptimisticConcurrency("BEAS_OWHS_BINDEFLINE", "code", "type", "lineId")]
    [ProducesResponseType(typeof(WarehouseRuleLineDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetByKey([FromQuery] string code, [FromQuery] string type, [FromQuery] int lineId)
    {
        WarehouseRuleLineDto? dto = await warehouseRuleLinesService.GetByKeyAsync(code, type, lineId);
        // A null from the repository is the only not-found path, and the 404 carries all three key
        // parts.
        if (dto == null)
            return RENRIZANotFound("WAREHOUSE_RULE_LINE", code, type, lineId);
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [ProducesResponseType(typeof(WarehouseRuleLineDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] WarehouseRuleLineDto dto)
    {
        WarehouseRuleLineDto created = await warehouseRuleLinesService.CreateAsync(dto, GetCurrentUser());
        // Setting the status on the JsonResult itself keeps the PascalCase options for the 201
        // reply.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("by-key")]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [OptimisticConcurrency("BEAS_OWHS_BINDEFLINE", "code", "type", "lineId")]
    [ProducesResponseType(typeof(WarehouseRuleLineDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromQuery] string code, [FromQuery] string type, [FromQuery] int lineId, [FromBody] WarehouseRuleLineDto dto)
    {
        // There is no not-found branch in this method; it returns the repository's result with
        // status 200.
        WarehouseRuleLineDto updated = await warehouseRuleLinesService.UpdateAsync(code, type, lineId, dto, GetCurrentUser());
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-key")]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromQuery] string code, [FromQuery] string type, [FromQuery] int lineId)
    {
        await warehouseRuleLinesService.DeleteAsync(code, type, lineId);
        return NoContent();
    }

    [HttpPost("Copy")]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [ProducesResponseType(typeof(WarehouseRuleLineDto), 201)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Copy([FromQuery] string code, [FromQuery] string type, [FromQuery] int lineId)
    {
        // The source line is named by its key in the query rather than a body, and the new copy is
        // returned with 201.
        WarehouseRuleLineDto copied = await warehouseRuleLinesService.CopyAsync(code, type, lineId, GetCurrentUser());
        return new JsonResult(copied, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPost("Reorder")]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Reorder([FromBody] WarehouseRuleLineReorderDto dto)
    {
        await warehouseRuleLinesService.ReorderAsync(dto, GetCurrentUser());
        return NoContent();
    }
}
