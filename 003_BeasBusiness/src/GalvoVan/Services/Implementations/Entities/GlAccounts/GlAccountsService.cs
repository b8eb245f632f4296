using BeasBusiness.Data;
using BeasBusiness.Models.Account;

using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.GlAccounts;

public partial class GlAccountsService(BeasDbContext beasContext) : IGlAccountsRepository
{
    public IQueryable<GlAccountDto> Get()
    {
        // Read-only source: no tracking, and callers compose filters on the returned query before
        // it runs.
        return GlAccountsService.Project(beasContext, beasContext.GlAccounts.AsNoTracking());
    }
}
