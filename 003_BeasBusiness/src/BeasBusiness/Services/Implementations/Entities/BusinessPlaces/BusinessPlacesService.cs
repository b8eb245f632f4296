/*
 * Exposes business places as an untracked query projected to DTOs, so filters, sorting or paging
 * that callers add run in the database.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BusinessPlaces
{
    public class BusinessPlacesService : IBusinessPlacesRepository
    {
        /// <summary>
        /// Nothing runs until the caller enumerates the query, and the mapper's expression becomes
        /// part of the SQL.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.BusinessPlace.BusinessPlaceDto> Get() => beasContext.BusinessPlaces.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.BusinessPlace.BusinessPlaceMapper.FromDbToDto);
        // Inject the database context
        private readonly BeasDbContext beasContext;
        public BusinessPlacesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
