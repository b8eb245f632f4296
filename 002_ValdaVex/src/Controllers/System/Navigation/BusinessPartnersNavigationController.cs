/*
 * Serves first, last, previous and next navigation over business partners, keyed by the string
 * CardCode. The repository's IQueryable is ordered by that code through the shared base endpoints.
 */
using System.Linq.Expressions;
using ValdaVex.Controllers.System.Navigation;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    [ApiController]
    [Route("api/system/navigation/business-partners")]
    [Tags("Navigation")]
    public class BusinessPartnersNavigationController : BaseNavigationController<BusinessPartnerDto, string>
    {
        private readonly IBusinessPartnersRepository businessPartnersRepository;

        public BusinessPartnersNavigationController(IBusinessPartnersRepository businessPartnersRepository)
        {
            this.businessPartnersRepository = businessPartnersRepository;
        }

        protected override IQueryable<BusinessPartnerDto> GetQuery() => businessPartnersRepository.Get();

        protected override Expression<Func<BusinessPartnerDto, string>> GetKeySelector() => x => x.CardCode;

        /// <summary>
        /// The key is passed through unchanged, which is the same behaviour the one-argument string
        /// base form gives.
        /// </summary>
        protected override string ParseKey(string key) => key;
    }
}
