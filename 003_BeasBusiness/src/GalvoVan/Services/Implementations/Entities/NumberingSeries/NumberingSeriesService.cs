using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.NumberingSeries
{
    /// <summary>
    /// Numbering-series repository; holds the database context and exposes no members.
    /// </summary>
    public class NumberingSeriesService : INumberingSeriesRepository
    {
        private readonly BriletroDbContext briletroContext;

        public NumberingSeriesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
