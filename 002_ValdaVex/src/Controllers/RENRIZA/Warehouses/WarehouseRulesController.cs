/*
 * Serves HTTP endpoints for warehouse rule headers, keyed by the pair code and type in the query
 * string, following the same pattern as the rule lines controller, whose key adds lineId. Each
 * action forwards to the injected rules repository and only turns the result into a response,
 * using the PascalCase JSON options for single items and write results. The class-level
 * requirement lists three permission names at View, while every write action also carries Edit on
 * "warehouse-rules".
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Warehouses;

[Route("api/renriza/WarehouseRules")]
[Tags("Warehouse Rules")]
[RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.View, "warehouse-rules", "warehouses", "items")] // Quyền xem data phương pháp xuất kho
public class WarehouseRulesController : BaseODataController
{
    private readonly IWarehouseRulesRepository warehouseRulesService;

    public WarehouseRulesController(IWarehouseRulesRepository warehouseRulesService)
    {
        this.warehouseRulesService = warehouseRulesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WarehouseRuleDto>), 200)]
    public ActionResult<IQueryable<WarehouseRuleDto>> Get()
    {
        // The queryable goes back unmaterialized and is enumerated only when the response is
        // written.
        return Ok(warehouseRulesService.Get());
    }

    /// <summary>
    /// Put lists the same table name and key names, and both match this action's code and type
    /// parameters.
    /// </summary>
    [HttpGet("by-key")]
    [OptimisticConcurrency("BEAS_OWHS_BINDEF", "code", "type")]
    [ProducesResponseType(typeof(WarehouseRuleDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetByKey([FromQuery] string code, [FromQuery] string type)
    {
        WarehouseRuleDto? dto = await warehouseRulesService.GetByKeyAsync(code, type);
        // Only a null result gives 404, reported with both key parts.
        if (dto == null)
            return RENRIZANotFound("WAREHOUSE_RULE", code, type);
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]// Quyền chỉnh sửa phương pháp xuất kho
    [ProducesResponseType(typeof(WarehouseRuleDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Post([FromBody] WarehouseRuleDto dto)
    {
        WarehouseRuleDto created = await warehouseRulesService.CreateAsync(dto, GetCurrentUser());
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("by-key")]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [OptimisticConcurrency("BEAS_OWHS_BINDEF", "code", "type")]
    [ProducesResponseType(typeof(WarehouseRuleDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromQuery] string code, [FromQuery] string type, [FromBody] WarehouseRuleDto dto)
    {
        // No not-found branch here: the repository's result is returned with status 200.
        WarehouseRuleDto updated = await warehouseRulesService.UpdateAsync(code, type, dto, GetCurrentUser());
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-key")]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromQuery] string code, [FromQuery] string type)
    {
        // If the delete call throws, no 204 is sent; this method has no other outcome.
        await warehouseRulesService.DeleteAsync(code, type);
        return NoContent();
    }

    [HttpPost("Duplicate")]
    [RequirePermission("warehouse-rules", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [ProducesResponseType(typeof(WarehouseRuleDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Duplicate([FromQuery] string code, [FromQuery] string type, [FromBody] WarehouseRuleDuplicateDto dto)
    {
        // The source rule is named by code and type in the query while the body DTO travels
        // alongside it, and the result is returned with 201.
        WarehouseRuleDto duplicated = await warehouseRulesService.DuplicateAsync(code, type, dto, GetCurrentUser());
        return new JsonResult(duplicated, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }
}
