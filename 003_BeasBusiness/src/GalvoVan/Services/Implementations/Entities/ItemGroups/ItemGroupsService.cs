using GalvoVan.Data;
using GalvoVan.Mappings.Entities.ItemGroup;
using GalvoVan.Models.ItemGroup;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.ItemGroups;

/// <summary>
/// Holds only the context; this class declares no members of its own beyond it.
/// </summary>
public class ItemGroupsService : IItemGroupsRepository
{
    private readonly BriletroDbContext briletroContext;

    public ItemGroupsService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
