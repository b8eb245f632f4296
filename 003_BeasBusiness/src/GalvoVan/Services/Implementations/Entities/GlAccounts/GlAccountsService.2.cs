using GalvoVan.Data;
using GalvoVan.Mappings.Entities.GlAccount;
using GalvoVan.Models.GlAccount;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.GlAccounts;

/// <summary>
/// Holds only the context; this class declares no members of its own beyond it.
/// </summary>
public class GlAccountsService : IGlAccountsRepository
{
    private readonly BriletroDbContext briletroContext;

    public GlAccountsService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
