/*
 * Serves cost carriers through a single read-only GET that forwards the repository's query
 * unchanged. Access is declared with RequirePermissionAny at read level over two permission names,
 * "wage-types" and "personnel", rather than one.
 */
using BeasBusiness.Models.CostCarrier;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.RENRIZA.CostCarriers;

/// <summary>
/// This controller is read-only.
/// </summary>
[Route("api/renriza/CostCarriers")]
[Tags("Cost Carriers")]
[RequirePermissionAny(AccessLevel.Read, "wage-types", "personnel")]
public class CostCarriersController : BaseODataController
{
    private readonly ICostCarriersRepository costCarriersService;

    public CostCarriersController(ICostCarriersRepository costCarriersService)
    {
        this.costCarriersService = costCarriersService;
    }

    [HttpGet]
    public ActionResult<IQueryable<CostCarrierDto>> Get()
    {
        // There is no key lookup here, so callers get the whole query result.
        return this.Ok(this.costCarriersService.Get());
    }
}
