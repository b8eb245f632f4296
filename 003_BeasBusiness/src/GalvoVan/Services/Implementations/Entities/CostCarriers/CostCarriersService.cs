using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace GalvoVan.Services.Implementations.Entities.CostCarriers
{
    /// <summary>
    /// Holds only the injected context; this part of the class defines no queries yet.
    /// </summary>
    public class CostCarriersService : ICostCarriersRepository
    {
        private readonly BriletroDbContext briletroContext;

        public CostCarriersService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
