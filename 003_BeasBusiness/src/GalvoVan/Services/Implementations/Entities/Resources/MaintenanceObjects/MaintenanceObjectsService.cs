using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.Resources.MaintenanceObjects;

/// <summary>
/// Holds only the context; no members are shown for this repository.
/// </summary>
public class MaintenanceObjectsService : IMaintenanceObjectsRepository
{
    private readonly BriletroDbContext briletroContext;

    public MaintenanceObjectsService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
