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

    /// <summary>
    /// Accounts whose U_beas_wip flag is set in any of the spellings GlAccountWipFlag accepts
    /// (read through the keyless OACT flag view, so the comparison happens in the database).
    /// </summary>
    public IQueryable<GlAccountDto> GetWipAccounts() => Project(beasContext, beasContext.GlAccounts.AsNoTracking()
        .Where(a => beasContext.GlAccountWipFlags.Any(f => f.AcctCode == a.AcctCode && f.Flag != null && GlAccountWipFlag.Values.Contains(f.Flag.Trim()))));

    /// <summary>Projects the given accounts to GlAccountDto; callers filter the source first.</summary>
    internal static IQueryable<GlAccountDto> Project(BeasDbContext beasContext, IQueryable<GlAccountDB> accounts) =>
        accounts.Select(global::BeasBusiness.Mappings.Entities.Account.GlAccountMapper.FromDbToDto);
}
