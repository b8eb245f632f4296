using GalvoVan.Data;
using GalvoVan.Mappings.Entities.WorkOrders;
using GalvoVan.Models.WorkOrders.WorkOrderBomLine;
using GalvoVan.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.OData.UriParser;

namespace GalvoVan.Services.Implementations.Entities.WorkOrders
{
    /// <summary>
    /// Holds only the database context so far; no repository members are implemented in this class.
    /// </summary>
    public class WorkOrderBomLinesService : IWorkOrderBomLinesRepository
    {
        private readonly BriletroDbContext briletroContext;

        public WorkOrderBomLinesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
