using GalvoVan.Models.QcOrder.QcOrderActivity;

namespace GalvoVan.Services.Repositories.Entities;

public interface IQcOrderActivitiesRepository
{
    /// <summary>
    /// Activities are always scoped to one QC order, given by its docEntry.
    /// </summary>
    IQueryable<QcOrderActivityDto> Get(int docEntry);
}
