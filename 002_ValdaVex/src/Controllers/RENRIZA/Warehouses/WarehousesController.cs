/*
 * Serves the warehouse list, a single warehouse by code and the accounts of a warehouse,
 * forwarding each to the injected warehouses repository. Single-warehouse reads go through Ok,
 * while the account list is written with the PascalCase JSON options.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Warehouses;

[Route("api/renriza/Warehouses")]
[Tags("Warehouses")]
[RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.View, "warehouses", "tools", "warehouse-rules")] // Quyền xem data kho, mã vạch, phương pháp xuất kho
public class WarehousesController : BaseODataController
{
    private readonly IWarehousesRepository warehousesRepository;

    public WarehousesController(IWarehousesRepository warehousesRepository)
    {
        this.warehousesRepository = warehousesRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WarehouseDto>), 200)]
    public ActionResult<IQueryable<WarehouseDto>> Get()
    {
        return Ok(warehousesRepository.Get());
    }

    /// <summary>
    /// The literal Accounts route outranks this parameter route, so GET Warehouses/Accounts reaches
    /// GetAccounts and never this method with key "Accounts".
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(WarehouseDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WarehouseDto>> Get([FromRoute] string key)
    {
        WarehouseDto? entity = await warehousesRepository.GetByKeyAsync(key);
        if (entity == null)
            return RENRIZANotFound("WAREHOUSE", key);
        return Ok(entity);
    }

    /// <summary>
    /// This View requirement on "warehouses" comes on top of the class-level one, which also lists
    /// "tools" and "warehouse-rules".
    /// </summary>
    [HttpGet("Accounts")]
    [RequirePermission("warehouses", BeasBusiness.Models.Permission.AccessLevel.View)]
    [ProducesResponseType(typeof(IReadOnlyList<BeasBusiness.Models.Account.GlAccountDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetAccounts([FromQuery] string whsCode)
    {
        IReadOnlyList<BeasBusiness.Models.Account.GlAccountDto>? result = await warehousesRepository.GetAccountsAsync(whsCode);
        // Only null means not found; an empty account list is still returned with 200.
        if (result == null)
            return RENRIZANotFound("WAREHOUSE", whsCode);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
