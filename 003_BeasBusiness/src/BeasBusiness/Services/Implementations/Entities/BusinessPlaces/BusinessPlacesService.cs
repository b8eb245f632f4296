using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BusinessPlaces
{
    /// <summary>
    /// The database context is injected, but the class has no members yet.
    /// </summary>
    public class BusinessPlacesService : IBusinessPlacesRepository
    {
        // Inject the database context
        private readonly BeasDbContext beasContext;
        public BusinessPlacesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
