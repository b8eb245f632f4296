/*
 * Implements the calendar repository by keeping the injected database context; no query or write
 * methods are declared in this class.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BeasKalenders
{
    public class BeasKalendersService : IBeasKalendersRepository
    {
        // Inject the database context
        private readonly BeasDbContext beasContext;
        public BeasKalendersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
