using BeasBusiness.Data;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BusinessPartners
{
    public partial class BusinessPartnersService : IBusinessPartnersRepository
    {
        // Inject the database context
        private readonly BeasDbContext beasContext;
        public BusinessPartnersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Get() lives in another part of this partial class.
        /// </summary>
        public async Task<BusinessPartnerDto?> GetByKeyAsync(string cardCode)
        {
            // The card code is compared exactly as passed, with no trimming, and null is returned
            // when no partner matches.
            return await Get().FirstOrDefaultAsync(x => x.CardCode == cardCode);
        }
    }
}
