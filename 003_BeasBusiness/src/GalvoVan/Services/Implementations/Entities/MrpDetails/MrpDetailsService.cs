using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.MrpDetails
{
    /// <summary>
    /// Holds the context for the MRP detail repository; no members beyond the constructor are
    /// defined here.
    /// </summary>
    public class MrpDetailsService : IMrpDetailsRepository
    {
        private readonly BriletroDbContext briletroContext;

        public MrpDetailsService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
