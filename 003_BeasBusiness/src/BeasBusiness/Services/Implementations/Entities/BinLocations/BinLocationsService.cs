/*
 * Exposes bin locations as an untracked query projected to DTOs, so filters, sorting or paging
 * that callers add run in the database.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BinLocations
{
    public class BinLocationsService : IBinLocationsRepository
    {
        /// <summary>
        /// Nothing runs until the caller enumerates the query, and the mapper's expression becomes
        /// part of the SQL.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.BinLocation.BinLocationDto> Get() => beasContext.BinLocations.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.BinLocation.BinLocationMapper.FromDbToDto);
        // Inject the database context
        private readonly BeasDbContext beasContext;
        public BinLocationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
