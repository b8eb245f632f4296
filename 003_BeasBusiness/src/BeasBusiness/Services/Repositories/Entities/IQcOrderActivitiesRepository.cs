using BeasBusiness.Models.QcOrder.QcOrderActivity;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Read aggregate for QC order activities, scoped to a single QC order.
    /// </summary>
    public interface IQcOrderActivitiesRepository
    {
        /// <summary>
        /// Returns the activities of the requested QC order.
        /// </summary>
        IQueryable<QcOrderActivityDto> Get(int docEntry);
    }
}
