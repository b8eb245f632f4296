using System.Data.Common;
using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;

namespace GalvoVan.Services.Implementations.Entities.TimeOperators
{
    /// <summary>
    /// Service class for TimeOperators-related operations
    /// </summary>
    public class TimeOperatorsService : ITimeOperatorsRepository
    {
        /// <summary>
        /// The context is injected per instance and is the service's only state; every query goes
        /// through it.
        /// </summary>
        private readonly BriletroDbContext briletroContext;
        public TimeOperatorsService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
