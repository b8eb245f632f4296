/*
 * Exposes first, last, previous and next lookup over business partners by CardCode. It derives
 * from the two-type base with a string key, so it supplies its own ParseKey.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for BusinessPartners entity
/// </summary>
[ApiController]
[Route("api/system/navigation/business-partners")]
[Tags("Navigation")]
public class BusinessPartnersNavigationController : BaseNavigationController<BusinessPartnerDto, string>
{
    private readonly IBusinessPartnersRepository _businessPartnersRepository;

    public BusinessPartnersNavigationController(IBusinessPartnersRepository businessPartnersRepository)
    {
        _businessPartnersRepository = businessPartnersRepository;
    }

    protected override IQueryable<BusinessPartnerDto> GetQuery()
    {
        return _businessPartnersRepository.Get();
    }

    protected override Expression<Func<BusinessPartnerDto, string>> GetKeySelector()
    {
        return x => x.CardCode;
    }

    /// <summary>
    /// The query string value is used as the key unchanged, so previous and next compare each
    /// stored CardCode directly against it.
    /// </summary>
    protected override string ParseKey(string key) => key;
}
