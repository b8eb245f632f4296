/*
 * Serves one read-only endpoint, GET api/renriza/ContactPersons, which wraps the injected
 * contact-persons repository's Get result in a 200 OK. The class-level RequirePermission attribute
 * asks for Read access on "business-partners".
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.ContactPerson;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ContactPersons;

[Route("api/renriza/ContactPersons")]
[Tags("Master Data")]
[RequirePermission("business-partners", AccessLevel.Read)]
public class ContactPersonsController : BaseODataController
{
    private readonly IContactPersonsRepository _contactPersonsService;

    public ContactPersonsController(IContactPersonsRepository contactPersonsService)
    {
        _contactPersonsService = contactPersonsService;
    }

    [HttpGet]
    public ActionResult<IQueryable<ContactPersonDto>> Get()
    {
        // No filtering or checking happens here; the repository result is passed on as returned.
        return Ok(_contactPersonsService.Get());
    }
}
