/*
 * Exposes GL accounts as two composable queries: the full set and a WIP subset.
 */
using BeasBusiness.Models.Account;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IGlAccountsRepository
    {
        IQueryable<GlAccountDto> Get();
        IQueryable<GlAccountDto> GetWipAccounts();
    }
}
