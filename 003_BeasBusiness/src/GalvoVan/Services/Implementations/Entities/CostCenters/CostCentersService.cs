using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace GalvoVan.Services.Implementations.Entities.CostCenters
{
    /// <summary>
    /// Holds only the injected context; this part of the class defines no queries yet.
    /// </summary>
    public class CostCentersService : ICostCentersRepository
    {
        private readonly BriletroDbContext briletroContext;

        public CostCentersService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
