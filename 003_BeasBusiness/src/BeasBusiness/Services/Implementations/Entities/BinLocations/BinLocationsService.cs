using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BinLocations
{
    /// <summary>
    /// The database context is injected, but the class has no members yet.
    /// </summary>
    public class BinLocationsService : IBinLocationsRepository
    {
        // Inject the database context
        private readonly BeasDbContext beasContext;
        public BinLocationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
