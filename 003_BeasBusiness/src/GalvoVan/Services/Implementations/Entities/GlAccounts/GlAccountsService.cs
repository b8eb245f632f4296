using GalvoVan.Data;
using GalvoVan.Models.Account;

using GalvoVan.Others.Exceptions;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.GlAccounts;

public partial class GlAccountsService(BriletroDbContext briletroContext) : IGlAccountsRepository
{
    public IQueryable<GlAccountDto> Get()
    {
        // Read-only source: no tracking, and callers compose filters on the returned query before
        // it runs.
        return GlAccountsService.Project(briletroContext, briletroContext.GlAccounts.AsNoTracking());
    }
}
