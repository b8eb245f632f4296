using ValdaVex.Others.Authorization;
using ValdaVex.Others.Exceptions;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.Warehouses;

/// <summary>
/// Controller for reading Warehouses.
/// Supports OData queries (GET) and lookup by key.
/// </summary>
[Route("api/renriza/Warehouses")]
[Tags("Warehouses")]
[RequirePermission("warehouses", AccessLevel.Read)]
public class WarehousesController : BaseODataController
{
    private readonly IWarehousesRepository warehousesRepository;

    public WarehousesController(IWarehousesRepository warehousesRepository)
    {
        this.warehousesRepository = warehousesRepository;
    }

    /// <summary>
    /// Gets a queryable collection of Warehouses.
    /// Supports OData query options including $filter, $select, $count, $orderby, $skip, $top.
    /// </summary>
    /// <returns>An OData queryable collection of Warehouses.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WarehouseDto>), 200)]
    public ActionResult<IQueryable<WarehouseDto>> Get()
    {
        // Returned as an unexecuted query so OData paging and filtering are applied before any
        // rows are read.
        return Ok(warehousesRepository.Get());
    }

    /// <summary>
    /// Gets a Warehouse by its key.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(WarehouseDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WarehouseDto>> Get([FromRoute] string key)
    {
        // Unlike the rule lookup, this one is delegated to the repository and awaited, so key
        // matching rules live there.
        var result = await warehousesRepository.GetByKeyAsync(key);
        // Null is treated as not found; the key is reported under the WhsCode name.
        if (result == null)
            return RENRIZANotFound("Warehouse", ("WhsCode", key));
        return Ok(result);
    }
}
