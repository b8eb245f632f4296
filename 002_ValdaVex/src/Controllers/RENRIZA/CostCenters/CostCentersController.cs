/*
 * Provides one read-only GET at api/renriza/CostCenters that returns the cost-centers repository's
 * Get result wrapped in a 200 OK. Access is gated at the class level by RequirePermission for Read
 * on "cost-centers".
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.CostCenters;

[Route("api/renriza/CostCenters")]
[Tags("Cost Centers")]
[RequirePermission("cost-centers", AccessLevel.Read)]
public class CostCentersController : BaseODataController
{
    private readonly ICostCentersRepository _costCentersService;

    public CostCentersController(ICostCentersRepository costCentersService)
    {
        _costCentersService = costCentersService;
    }

    [HttpGet]
    public ActionResult<IQueryable<CostCenterDto>> Get()
    {
        // The action adds no checks of its own beyond the class attribute.
        return Ok(_costCentersService.Get());
    }
}
