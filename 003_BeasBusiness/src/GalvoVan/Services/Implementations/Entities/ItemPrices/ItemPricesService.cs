using GalvoVan.Data;
using GalvoVan.Mappings.Entities.ItemPrice;
using GalvoVan.Models.ItemPrice;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.ItemPrices;

/// <summary>
/// Holds only the context; this class declares no members of its own beyond it.
/// </summary>
public class ItemPricesService : IItemPricesRepository
{
    private readonly BriletroDbContext briletroContext;

    public ItemPricesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
