using BeasBusiness.Models.Account;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for G/L accounts (<c>A_Konto</c>).
/// </summary>
public interface IGlAccountsRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<GlAccountDto> Get();
}
