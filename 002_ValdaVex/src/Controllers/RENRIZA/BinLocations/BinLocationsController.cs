/*
 * Lists bin locations as a read-only queryable for callers with read access on any of six areas:
 * warehouses, both goods receipt kinds, stock transfer, tools and warehouse rules.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BinLocations;

[Route("api/renriza/BinLocations")]
[Microsoft.AspNetCore.Http.Tags("Bin Locations")]
[RequirePermissionAny(AccessLevel.Read, "warehouses", "goods-receipt", "goods-receipt-po", "stock-transfer", "tools", "warehouse-rules")]
public class BinLocationsController(IBinLocationsRepository binLocationsService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BinLocationDto>), 200)]
    public ActionResult<IQueryable<BinLocationDto>> Get() => Ok(binLocationsService.Get());
}
