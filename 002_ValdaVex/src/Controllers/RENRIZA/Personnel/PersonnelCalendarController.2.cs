/*
 * Returns calendar days for one person between two dates as JSON, handing the lookup to the
 * calendar repository.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/PersonnelCalendar")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelCalendarController : BaseODataController
{
    private readonly IPersonnelCalendarRepository personnelCalendar;

    public PersonnelCalendarController(IPersonnelCalendarRepository personnelCalendar)
    {
        this.personnelCalendar = personnelCalendar;
    }

    [HttpGet]
    [ProducesResponseType(typeof(List<PersonnelCalendarDayDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get([FromQuery] string persId, [FromQuery] DateTime from, [FromQuery] DateTime to)
        => new JsonResult(await personnelCalendar.GetDaysAsync(persId.Trim(), from, to), RenrizaJsonOptions.PascalCase);
}
