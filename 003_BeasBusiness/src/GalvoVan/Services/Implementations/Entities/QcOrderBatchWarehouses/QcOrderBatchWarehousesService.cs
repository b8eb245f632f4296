using GalvoVan.Data;
using GalvoVan.Mappings.Entities.QcOrderBatchWarehouses;
using GalvoVan.Models.QcOrderBatchWarehouses;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.QcOrderBatchWarehouses
{
    /// <summary>
    /// Holds only the injected context; no member reads it in this file, so any query methods live
    /// in another part or type.
    /// </summary>
    public class QcOrderBatchWarehousesService : IQcOrderBatchWarehousesRepository
    {
        private readonly BriletroDbContext briletroContext;

        public QcOrderBatchWarehousesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
