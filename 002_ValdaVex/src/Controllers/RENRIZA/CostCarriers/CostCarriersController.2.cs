using BeasBusiness.Models.CostCarrier;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.CostCarriers;

/// <summary>
/// This controller is read-only and has no permission attribute, unlike cost centres.
/// </summary>
[Route("api/renriza/CostCarriers")]
[Tags("Cost Carriers")]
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
        // The query is returned unmaterialised so that OData options can be applied to it.
        return this.Ok(this.costCarriersService.Get());
    }
}
