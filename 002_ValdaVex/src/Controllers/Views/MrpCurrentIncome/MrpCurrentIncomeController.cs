/*
 * Serves MRP current-income rows at GET api/renriza/MrpCurrentIncome to callers with read access
 * to mrp-scenarios. Its single action passes the repository's queryable straight into the
 * response.
 */
using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.MrpCurrentIncome;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.Views.MrpCurrentIncome;

[Route("api/renriza/MrpCurrentIncome")]
[Tags("MRP Results")]
[RequirePermission("mrp-scenarios", AccessLevel.ReadOnly)]
public class MrpCurrentIncomeController : BaseODataController
{
    private readonly IMrpCurrentIncomeRepository mrpCurrentIncomeService;

    public MrpCurrentIncomeController(IMrpCurrentIncomeRepository mrpCurrentIncomeService)
    {
        this.mrpCurrentIncomeService = mrpCurrentIncomeService;
    }

    /// <summary>
    /// Returns mrp_current_movements rows (as total or outstanding per scenario).
    /// Supports sorting and pagination via query parameters.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MrpCurrentIncomeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<MrpCurrentIncomeDto>> Get()
    {
        // No scenario or other argument is passed, so the queryable is not narrowed here. It is
        // wrapped in Ok without being enumerated.
        return Ok(mrpCurrentIncomeService.Get());
    }
}
