/*
 * Lists UoM groups with one GET that wraps the repository's query in a 200 response; there is no
 * keyed read, no write and no permission attribute on this controller.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.UomGroups;

[Route("api/renriza/UomGroups")]
[Tags("Master Data")]
public class UomGroupsController : BaseODataController
{
    private readonly IUomGroupsRepository uomGroupsService;

    public UomGroupsController(IUomGroupsRepository uomGroupsService)
    {
        this.uomGroupsService = uomGroupsService;
    }

    [HttpGet]
    public ActionResult<IQueryable<BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupDto>> Get()
    {
        return Ok(uomGroupsService.Get());
    }
}
