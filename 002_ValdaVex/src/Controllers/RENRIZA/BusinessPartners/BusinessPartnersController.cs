/*
 * Reads business partners, as a queryable list or as one partner by string key, for callers with
 * read access on business-partners, tools or warehouse-rules. The keyed action returns the DTO
 * through Ok, so it uses the default formatter rather than the PascalCase JsonResult that some
 * sibling controllers write.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BusinessPartners;

[Route("api/renriza/BusinessPartners")]
[Microsoft.AspNetCore.Http.Tags("BusinessPartners")]
[RequirePermissionAny(AccessLevel.Read, "business-partners", "tools", "warehouse-rules")]
public class BusinessPartnersController(IBusinessPartnersRepository businessPartnersRepository) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BusinessPartnerDto>), 200)]
    public ActionResult<IQueryable<BusinessPartnerDto>> Get() => Ok(businessPartnersRepository.Get());

    /// <summary>
    /// The route key goes to the repository exactly as received, with no trimming or case change
    /// here.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(BusinessPartnerDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BusinessPartnerDto>> Get([FromRoute] string key)
    {
        var result = await businessPartnersRepository.GetByKeyAsync(key);
        // A missing partner gives the RENRIZA not-found response tagged BUSINESS_PARTNER.
        if (result == null) return RENRIZANotFound("BUSINESS_PARTNER", key);
        return Ok(result);
    }
}
