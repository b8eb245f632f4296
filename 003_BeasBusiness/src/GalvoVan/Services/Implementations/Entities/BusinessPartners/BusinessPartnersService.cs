/*
 * Implements the business-partner repository on top of BeasDbContext. Key lookup first runs the
 * Get projection for the partner, then fills FreeText with a second query against the
 * BusinessPartners table.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using BeasBusiness.Mappings.Entities.BusinessPartners;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Expressions;
using BeasBusiness.Others.OData;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Data;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using BeasBusiness.Models.User.Scope;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BusinessPartners;

/// <summary>
/// Concrete BusinessPartners repository, registered via
/// <c>services.AddScoped&lt;IBusinessPartnersRepository, BusinessPartnersService&gt;()</c> in
/// AppConfigurations.
/// </summary>
public partial class BusinessPartnersService : IBusinessPartnersRepository
{
    /// <summary>
    /// Shared context, used both for the projection and for the extra FreeText query.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public BusinessPartnersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// If no partner matches, the method returns null before the second query. Otherwise FreeText
    /// is read separately and written onto the returned DTO, and it stays null if that query finds
    /// no value.
    /// </summary>
    public async Task<BusinessPartnerDto?> GetByKeyAsync(string cardCode)
    {
        BusinessPartnerDto? partner = await Get().FirstOrDefaultAsync(x => x.CardCode == cardCode);
        if (partner == null) return null;
        // A second, untracked round trip that selects only the FreeText column for the same
        // CardCode.
        partner.FreeText = await beasContext.BusinessPartners.AsNoTracking()
            .Where(bp => bp.CardCode == cardCode).Select(bp => bp.FreeText).FirstOrDefaultAsync();
        return partner;
    }
}
