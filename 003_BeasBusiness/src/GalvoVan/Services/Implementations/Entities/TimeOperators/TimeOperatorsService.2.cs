using GalvoVan.Data;
using GalvoVan.Services.Repositories;
using System.Linq.Expressions;

namespace GalvoVan.Services.Implementations.Entities.TimeOperators
{
    /// <summary>
    /// The operator service holds only the injected context, so every query it runs goes through
    /// that one context instance.
    /// </summary>
    public class TimeOperatorsService : Repositories.Entities.ITimeOperatorsRepository
    {
        private readonly BriletroDbContext briletroContext;

        public TimeOperatorsService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
