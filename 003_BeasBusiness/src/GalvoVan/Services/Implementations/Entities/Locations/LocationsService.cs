/*
 * Implements the locations repository interface by keeping a database context supplied through its
 * constructor, and declares no other members.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Locations
{
    public class LocationsService : ILocationsRepository
    {
        private readonly BeasDbContext beasContext;

        public LocationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
