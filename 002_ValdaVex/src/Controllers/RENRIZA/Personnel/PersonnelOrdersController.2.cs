/*
 * Lists personnel orders for one person through the orders repository.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.PersonnelOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/PersonnelOrders")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelOrdersController : BaseODataController
{
    private readonly IPersonnelOrdersRepository personnelOrderService;

    public PersonnelOrdersController(IPersonnelOrdersRepository personnelOrderService)
    {
        this.personnelOrderService = personnelOrderService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PersonnelOrderDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<PersonnelOrderDto>> Get([FromQuery] string persId)
    {
        // persId is passed untrimmed, unlike the reads in the neighbouring personnel controllers.
        // The IQueryable is returned unmaterialized and goes out through Ok's normal formatting
        // rather than the PascalCase JsonResult used elsewhere.
        return Ok(personnelOrderService.Get(persId));
    }
}
