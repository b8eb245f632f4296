/*
 * Offers locations only as a read-only, untracked query mapped to DTOs; there are no write
 * methods.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Locations
{
    public class LocationsService : ILocationsRepository
    {
        /// <summary>
        /// Callers can compose further filters onto this query before it runs.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Location.LocationDto> Get() => beasContext.Locations.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Location.LocationMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public LocationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
