/*
 * Exposes calendar rows through one read-only GET that returns the repository's queryable; unlike
 * most sibling controllers it declares no permission attribute of its own.
 */
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BeasKalenders;

/// <summary>BEAS_KALENDER okuma noktasi.</summary>
[Route("api/renriza/BeasKalenders")]
[Microsoft.AspNetCore.Http.Tags("Beas Calendar")]
public class BeasKalendersController(IBeasKalendersRepository service) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasKalenderDto>), 200)]
    public ActionResult<IQueryable<BeasKalenderDto>> Get() => Ok(service.Get());
}
