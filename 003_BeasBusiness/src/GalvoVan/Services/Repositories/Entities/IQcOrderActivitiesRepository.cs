/*
 * Lists the activities of one QC order through a query scoped by docEntry.
 */
using BeasBusiness.Models.QcOrder.QcOrderActivity;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcOrderActivitiesRepository
{
    IQueryable<QcOrderActivityDto> Get(int docEntry);
}
