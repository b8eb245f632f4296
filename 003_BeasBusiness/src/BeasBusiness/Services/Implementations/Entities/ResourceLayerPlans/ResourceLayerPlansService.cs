using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ResourceLayerPlans
{
    /// <summary>
    /// Keeps the injected data context for resource layer plan access.
    /// </summary>
    public class ResourceLayerPlansService(BeasDbContext beasContext) : IResourceLayerPlansRepository
    {
        private readonly BeasDbContext beasContext = beasContext;
    }
}
