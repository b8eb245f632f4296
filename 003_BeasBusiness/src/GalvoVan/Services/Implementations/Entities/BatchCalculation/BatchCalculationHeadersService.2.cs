using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.BatchCalculation;

/// <summary>
/// Holds only the injected context; this type declares no query or write members of its own.
/// </summary>
public class BatchCalculationHeadersService : IBatchCalculationHeadersRepository
{
    private readonly BriletroDbContext briletroContext;

    public BatchCalculationHeadersService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
