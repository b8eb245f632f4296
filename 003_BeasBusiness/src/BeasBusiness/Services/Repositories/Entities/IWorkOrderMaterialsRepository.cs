/*
 * Manages BOM component lines of a work-order position, keyed by docEntry, lineNumber and
 * bomLineId. It offers query, lookup, create, update and delete, plus RenumberAsync, which takes
 * only docEntry and lineNumber and so acts on a whole position; every write takes the acting user.
 */
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrderMaterialsRepository
    {
        IQueryable<WorkOrderMaterialDto> Get();

        Task<WorkOrderMaterialDto?> GetByKeyAsync(int docEntry, int lineNumber, int bomLineId);

        Task<WorkOrderMaterialDto> CreateAsync(WorkOrderMaterialDto dto, string currentUser);

        Task<WorkOrderMaterialDto> UpdateAsync(int docEntry, int lineNumber, int bomLineId, WorkOrderMaterialDto dto, string currentUser);

        Task DeleteAsync(int docEntry, int lineNumber, int bomLineId, string currentUser);

        /// <summary>
        /// No bomLineId here: renumbering addresses the position as a whole, not one line.
        /// </summary>
        Task RenumberAsync(int docEntry, int lineNumber, string currentUser);
    }
}
