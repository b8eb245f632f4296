/*
 * Stores the injected BeasDbContext for MRP details but defines no queries or members besides the
 * constructor.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.MrpDetails
{
    public class MrpDetailsService : IMrpDetailsRepository
    {
        private readonly BeasDbContext beasContext;

        public MrpDetailsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
