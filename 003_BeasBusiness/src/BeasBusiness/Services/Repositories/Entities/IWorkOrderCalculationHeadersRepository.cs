using System.Linq;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Read-only access to work-order calculation headers (calculation price rows).
    /// </summary>
    public interface IWorkOrderCalculationHeadersRepository
    {
        /// <summary>
        /// A composable, read-only query over calculation headers.
        /// </summary>
        IQueryable<WorkOrderCalculationHeaderDto> Get();
    }
}
