using ValdaVex.Others.Authorization;
using ValdaVex.Others.Exceptions;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace ValdaVex.Controllers.RENRIZA.Warehouses;

/// <summary>
/// Controller for managing Warehouse Rule operations.
/// Reads SAP WarehouseRules (OWHR).
/// </summary>
[Route("api/renriza/WarehouseRules")]
[Tags("Warehouse Rules")]
[RequirePermission("warehouses", AccessLevel.Read)]
public class WarehouseRulesController : BaseODataController
{
    private readonly IWarehouseRulesRepository warehouseRulesService;

    public WarehouseRulesController(IWarehouseRulesRepository warehouseRulesService)
    {
        this.warehouseRulesService = warehouseRulesService;
    }

    /// <summary>
    /// Gets a queryable collection of Warehouse Rules.
    /// Supports OData query options including $filter, $select, $expand, $count, $orderby, $skip, $top.
    /// Composite primary key: Code + Type.
    /// </summary>
    /// <returns>An OData queryable collection of Warehouse Rules.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WarehouseRuleDto>), 200)]
    public ActionResult<IQueryable<WarehouseRuleDto>> Get()
    {
        var queryable = warehouseRulesService.Get();
        return Ok(queryable);
    }

    /// <summary>
    /// Gets a Warehouse Rule by its composite key.
    /// </summary>
    [HttpGet("{keyCode}/{keyType}")]
    [ProducesResponseType(typeof(WarehouseRuleDto), 200)]
    [ProducesResponseType(404)]
    public ActionResult<WarehouseRuleDto> Get(
        [FromRoute] string keyCode,
        [FromRoute] string keyType)
    {
        // The full queryable is reused for the key lookup so it goes through the same projection
        // as the collection endpoint.
        var query = warehouseRulesService.Get();
        // Both Code and Type must match exactly, since the key is composite; string comparison
        // follows the database collation once translated to SQL.
        var result = query.AsNoTracking().Where(x => x.Code == keyCode && x.Type == keyType).FirstOrDefault();

        // A null result means no row for this pair, and both values are echoed in the 404 body.
        if (result == null)
            return RENRIZANotFound("Warehouse Rule", ("Code", keyCode), ("Type", keyType));

        // Returned with the default formatter, not the PascalCase options used by other by-key
        // endpoints.
        return Ok(result);
    }
}
