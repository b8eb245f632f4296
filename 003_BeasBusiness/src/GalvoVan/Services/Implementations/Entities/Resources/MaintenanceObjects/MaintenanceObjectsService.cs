using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Resources.MaintenanceObjects;

/// <summary>
/// Holds only the context; no members are shown for this repository.
/// </summary>
public class MaintenanceObjectsService : IMaintenanceObjectsRepository
{
    private readonly BeasDbContext beasContext;

    public MaintenanceObjectsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
