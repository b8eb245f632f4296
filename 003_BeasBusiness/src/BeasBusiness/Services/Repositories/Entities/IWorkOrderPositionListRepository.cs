using System.Linq;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// The work-order position list: a read-only, per-position aggregate.
    /// </summary>
    public interface IWorkOrderPositionListRepository
    {
        /// <summary>
        /// A composable, read-only query with one aggregated row per position.
        /// </summary>
        IQueryable<WorkOrderPositionListDto> Get();
    }
}
