/*
 * Returns cost centers through one GET action that passes the repository's IQueryable straight
 * into a 200 response, gated by the "cost-centers" permission on the class.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.CostCenters;

[Route("api/renriza/CostCenters")]
[Tags("Cost Centers")]
[RequirePermission("cost-centers")]
public class CostCentersController : BaseODataController
{
    private readonly ICostCentersRepository costCentersService;

    public CostCentersController(ICostCentersRepository costCentersService)
    {
        this.costCentersService = costCentersService;
    }

    [HttpGet]
    public ActionResult<IQueryable<CostCenterDto>> Get()
    {
        // Any shaping of the result happens outside this method.
        return this.Ok(this.costCentersService.Get());
    }
}
