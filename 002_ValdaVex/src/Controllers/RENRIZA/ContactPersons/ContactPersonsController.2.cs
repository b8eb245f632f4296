/*
 * Exposes contact persons as a read-only GET endpoint that hands back whatever the injected
 * repository's Get returns.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.ContactPerson;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ContactPersons;

[Route("api/renriza/ContactPersons")]
[Tags("Master Data")]
[RequirePermission("business-partners")]
public class ContactPersonsController : BaseODataController
{
    private readonly IContactPersonsRepository contactPersonsService;

    public ContactPersonsController(IContactPersonsRepository contactPersonsService)
    {
        this.contactPersonsService = contactPersonsService;
    }

    [HttpGet]
    public ActionResult<IQueryable<ContactPersonDto>> Get()
    {
        // The IQueryable goes into a 200 response as it is, with no filtering or materialization
        // in this controller.
        return this.Ok(this.contactPersonsService.Get());
    }
}
