/*
 * Exposes calendar rows as a deferred, untracked query of DTOs, mapped by a shared projection so
 * callers can add filters before it runs.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BeasKalenders
{

    public class BeasKalendersService : IBeasKalendersRepository
    {
        /// <summary>
        /// Nothing executes until enumerated; AsNoTracking keeps the context from saving changes to
        /// these rows.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.BeasKalender.BeasKalenderDto> Get() => beasContext.BeasKalenders.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.BeasKalender.BeasKalenderMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        // Constructor met dependency injection
        public BeasKalendersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
