using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.WorkOrders.WorkOrderCalculationHeaders;

/// <summary>
/// Holds only the database context and exposes no queries of its own.
/// </summary>
public class WorkOrderCalculationHeadersService : IWorkOrderCalculationHeadersRepository
{
    private readonly BriletroDbContext briletroContext;

    public WorkOrderCalculationHeadersService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
