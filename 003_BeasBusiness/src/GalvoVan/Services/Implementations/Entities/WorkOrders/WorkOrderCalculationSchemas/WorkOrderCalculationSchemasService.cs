using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.WorkOrders.WorkOrderCalculationSchemas;

/// <summary>
/// Holds only the database context; it exposes no queries of its own.
/// </summary>
public class WorkOrderCalculationSchemasService : IWorkOrderCalculationSchemasRepository
{
    private readonly BriletroDbContext briletroContext;

    public WorkOrderCalculationSchemasService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
