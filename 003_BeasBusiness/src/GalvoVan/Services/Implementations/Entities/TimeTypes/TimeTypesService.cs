using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;

namespace GalvoVan.Services.Implementations.Entities.TimeTypes;

/// <summary>
/// Holds only the database context; it declares no lookups of its own.
/// </summary>
public class TimeTypesService : ITimeTypesRepository
{
    private readonly BriletroDbContext briletroContext;

    public TimeTypesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
