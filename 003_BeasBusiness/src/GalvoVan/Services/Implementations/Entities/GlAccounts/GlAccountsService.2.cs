/*
 * Implements the GlAccount repository contract over a BeasDbContext that is supplied through the
 * constructor and kept in a read-only field for data access.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.GlAccount;
using BeasBusiness.Models.GlAccount;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.GlAccounts;

public class GlAccountsService : IGlAccountsRepository
{
    private readonly BeasDbContext beasContext;

    public GlAccountsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
