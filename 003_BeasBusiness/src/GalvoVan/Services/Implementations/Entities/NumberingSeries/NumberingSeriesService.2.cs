using GalvoVan.Data;
using GalvoVan.Mappings.Entities.NumberingSeries;
using GalvoVan.Models.Files.NumberingSeries;
using GalvoVan.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.NumberingSeries
{
    /// <summary>
    /// Has no members beyond the injected context. Any interface members it must expose are not
    /// defined here.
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
