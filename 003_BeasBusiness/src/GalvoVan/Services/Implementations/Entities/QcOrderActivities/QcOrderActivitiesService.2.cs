using GalvoVan.Data;
using GalvoVan.Mappings.Entities.QcOrderActivities;
using GalvoVan.Models.QcOrderActivities;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace GalvoVan.Services.Implementations.Entities.QcOrderActivities
{
    /// <summary>
    /// Holds only the injected context; no member reads it in this file, so any query methods live
    /// in another part or type.
    /// </summary>
    public class QcOrderActivitiesService : IQcOrderActivitiesRepository
    {
        private readonly BriletroDbContext briletroContext;

        public QcOrderActivitiesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
