/*
 * Publishes the monthly figures that the injected repository returns as a single read-only list
 * endpoint, behind the Full "personnel" permission.
 */
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/MonthlyFigures")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Full)]
public class MonthlyFiguresController(IMonthlyFiguresRepository monthlyFiguresService) : BaseODataController
{
    /// <summary>
    /// The repository's IQueryable is handed to Ok as it is, without being materialized here. It is
    /// enumerated only when the response is written.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MonthlyFiguresDto>), 200)]
    public ActionResult<IQueryable<MonthlyFiguresDto>> Get() => Ok(monthlyFiguresService.Get());
}
