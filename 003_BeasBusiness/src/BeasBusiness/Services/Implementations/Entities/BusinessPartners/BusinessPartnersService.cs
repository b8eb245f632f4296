/*
 * Serves business partners as an untracked query projected to DTOs that adds each partner's card
 * group name, and looks up one partner by card code through that same query. The left join keeps
 * partners whose group code matches no card group. The lookup filter is composed onto the
 * projection, so it runs in the database and no partner list is loaded into memory first.
 */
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
        /// Partners with the name of their card group (null when the group code matches none).
        /// </summary>
        public IQueryable<BusinessPartnerDto> Get() =>
            from bp in beasContext.BusinessPartners.AsNoTracking()
            join g in beasContext.CardGroups.AsNoTracking() on bp.GroupCode equals g.GroupCode into groups
            from g in groups.DefaultIfEmpty()
            select new BusinessPartnerDto
            {
                CardCode = bp.CardCode,
                CardName = bp.CardName,
                CardType = bp.CardType,
                GroupName = g != null ? g.GroupName : null,
                Address = bp.Address,
                ZipCode = bp.ZipCode,
                MailAddres = bp.MailAddres,
                MailZipCode = bp.MailZipCode,
                City = bp.City,
                Country = bp.Country,
                Phone1 = bp.Phone1,
                Phone2 = bp.Phone2,
                Fax = bp.Fax,
                EMail = bp.EMail,
                Pager = bp.Pager,
                Cellular = bp.Cellular,
                Notes = bp.Notes,
                FreeText = bp.FreeText
            };

        /// <summary>
        /// Matches the card code exactly and returns null when no partner has it; the filter is
        /// added to Get's query, so only the first matching row is fetched.
        /// </summary>
        public async Task<BusinessPartnerDto?> GetByKeyAsync(string cardCode)
        {
            return await Get().FirstOrDefaultAsync(x => x.CardCode == cardCode);
        }
    }
}
