using System.Linq.Expressions;
using System.Threading.Tasks;
using GalvoVan.Mappings.Entities.BusinessPartners;
using GalvoVan.Models.BusinessPartner;
using GalvoVan.Others.Exceptions;
using GalvoVan.Others.Expressions;
using GalvoVan.Others.OData;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Data;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using GalvoVan.Models.User.Scope;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.BusinessPartners;

/// <summary>
/// Concrete BusinessPartners repository, registered via
/// <c>services.AddScoped&lt;IBusinessPartnersRepository, BusinessPartnersService&gt;()</c> in
/// AppConfigurations.
/// </summary>
public partial class BusinessPartnersService : IBusinessPartnersRepository
{
    /// <summary>
    /// Scoped like the context, so one instance serves a single request.
    /// </summary>
    private readonly BriletroDbContext briletroContext;

    public BusinessPartnersService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }

    /// <summary>
    /// Returns null when no partner has this code. FreeText is loaded in a second, untracked query,
    /// so the projection from Get does not fill it.
    /// </summary>
    public async Task<BusinessPartnerDto?> GetByKeyAsync(string cardCode)
    {
        BusinessPartnerDto? partner = await Get().FirstOrDefaultAsync(x => x.CardCode == cardCode);
        if (partner == null) return null;
        // This runs after the first query has finished; a partner deleted between the two reads
        // keeps a null FreeText.
        partner.FreeText = await briletroContext.BusinessPartners.AsNoTracking()
            .Where(bp => bp.CardCode == cardCode).Select(bp => bp.FreeText).FirstOrDefaultAsync();
        return partner;
    }
}
