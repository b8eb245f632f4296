using System.Linq;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Work-order calculation schemas (cost/price areas). Read-only.
    /// </summary>
    public interface IWorkOrderCalculationSchemasRepository
    {
        /// <summary>
        /// A composable, read-only query over calculation schemas.
        /// </summary>
        IQueryable<WorkOrderCalculationSchemaDto> Get();
    }
}
