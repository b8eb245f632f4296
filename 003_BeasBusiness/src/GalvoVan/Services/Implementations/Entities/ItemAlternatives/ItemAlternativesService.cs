using GalvoVan.Data;
using GalvoVan.Mappings.Entities.ItemAlternative;
using GalvoVan.Models.ItemAlternative;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.ItemAlternatives;

/// <summary>
/// Holds only the context; this class declares no members of its own beyond it.
/// </summary>
public class ItemAlternativesService : IItemAlternativesRepository
{
    private readonly BriletroDbContext briletroContext;

    public ItemAlternativesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
