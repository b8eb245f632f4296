using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderActivities;

/// <summary>
/// Holds only the injected context; it declares no members of its own beyond the constructor.
/// </summary>
public class QcOrderActivitiesService : IQcOrderActivitiesRepository
{
    private readonly BeasDbContext beasContext;

    public QcOrderActivitiesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
