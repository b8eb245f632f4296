/*
 * Exposes one GET at api/renriza/CustomerEquipmentCards that returns the customer-equipment-cards
 * repository's Get result inside a 200 OK. The class is guarded by RequirePermissionAny at Read
 * level over "internal-maintenance" and "external-maintenance", and it has no key lookup and no
 * write actions.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.CustomerEquipmentCard;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.CustomerEquipmentCards;

[Route("api/renriza/CustomerEquipmentCards")]
[Tags("Customer Equipment Cards")]
[RequirePermissionAny(AccessLevel.Read, "internal-maintenance", "external-maintenance")]
public class CustomerEquipmentCardsController : BaseODataController
{
    private readonly ICustomerEquipmentCardsRepository _customerEquipmentCardsService;

    public CustomerEquipmentCardsController(ICustomerEquipmentCardsRepository customerEquipmentCardsService)
    {
        _customerEquipmentCardsService = customerEquipmentCardsService;
    }

    [HttpGet]
    public ActionResult<IQueryable<CustomerEquipmentCardDto>> Get()
    {
        return Ok(_customerEquipmentCardsService.Get());
    }
}
