/*
 * Exposes a single GET at api/renriza/CostCarriers that returns the cost-carriers repository's Get
 * result inside a 200 OK. It is guarded by RequirePermissionAny at Read level over "wage-types"
 * and "personnel", and neither name is a cost-carrier permission.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.CostCarrier;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.CostCarriers;

[Route("api/renriza/CostCarriers")]
[Tags("Cost Carriers")]
[RequirePermissionAny(AccessLevel.Read, "wage-types", "personnel")]
public class CostCarriersController : BaseODataController
{
    private readonly ICostCarriersRepository _costCarriersService;

    public CostCarriersController(ICostCarriersRepository costCarriersService)
    {
        _costCarriersService = costCarriersService;
    }

    [HttpGet]
    public ActionResult<IQueryable<CostCarrierDto>> Get()
    {
        return Ok(_costCarriersService.Get());
    }
}
