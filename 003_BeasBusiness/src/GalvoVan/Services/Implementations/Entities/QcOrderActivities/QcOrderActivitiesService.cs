using GalvoVan.Data;
using GalvoVan.Services.Others;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.QcOrderActivities;

/// <summary>
/// Holds only the injected context; it declares no members of its own beyond the constructor.
/// </summary>
public class QcOrderActivitiesService : IQcOrderActivitiesRepository
{
    private readonly BriletroDbContext briletroContext;

    public QcOrderActivitiesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
