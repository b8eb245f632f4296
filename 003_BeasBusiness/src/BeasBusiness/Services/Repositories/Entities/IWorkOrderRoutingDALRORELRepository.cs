/*
 * Exposes four child collections of a work-order routing position (tools, utilities, parallel and
 * alternative resources) through parallel sets of methods per kind: a queryable, a lookup, create
 * and update. All kinds share the four-part key docEntry, lineNumber, posId and toolPositionId.
 * Deletion is one method keyed by those same four values, with no parameter naming the kind.
 */
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// CRUD for the four child tables of a work-order routing position
    /// (Tools / Utilities / Parallel Resources / Alternative Resources).
    /// </summary>
    public interface IWorkOrderRoutingDALRORELRepository
    {
        // -- Queries --
        IQueryable<WorkOrderRoutingToolDto> GetTools();
        /// <summary>
        /// Each kind has its own queryable, so combining tools, utilities and resources requires
        /// separate calls.
        /// </summary>
        IQueryable<WorkOrderRoutingUtilityDto> GetUtilities();
        IQueryable<WorkOrderRoutingParallelDto> GetParallelResources();
        IQueryable<WorkOrderRoutingAlternativeDto> GetAlternativeResources();

        // -- Queries by-key --
        // Returns null if not found.
        Task<WorkOrderRoutingToolDto?> GetToolAsync(int docEntry, int lineNumber, int posId, int toolPositionId);
        /// <summary>
        /// Same four-part key as GetToolAsync; the last parameter is named toolPositionId for every
        /// kind.
        /// </summary>
        Task<WorkOrderRoutingUtilityDto?> GetUtilityAsync(int docEntry, int lineNumber, int posId, int toolPositionId);
        Task<WorkOrderRoutingParallelDto?> GetParallelAsync(int docEntry, int lineNumber, int posId, int toolPositionId);
        Task<WorkOrderRoutingAlternativeDto?> GetAlternativeAsync(int docEntry, int lineNumber, int posId, int toolPositionId);

        // -- Mutations --
        Task<WorkOrderRoutingToolDto> CreateToolAsync(WorkOrderRoutingToolDto dto, string currentUser);
        /// <summary>
        /// Create reads the key from the DTO, whereas update and delete receive it as explicit
        /// parameters.
        /// </summary>
        Task<WorkOrderRoutingUtilityDto> CreateUtilityAsync(WorkOrderRoutingUtilityDto dto, string currentUser);
        Task<WorkOrderRoutingParallelDto> CreateParallelAsync(WorkOrderRoutingParallelDto dto, string currentUser);
        Task<WorkOrderRoutingAlternativeDto> CreateAlternativeAsync(WorkOrderRoutingAlternativeDto dto, string currentUser);

        /// <summary>
        /// The key is passed both as parameters and possibly inside the DTO; the parameters name
        /// the row to change.
        /// </summary>
        Task<WorkOrderRoutingToolDto> UpdateToolAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingToolDto dto, string currentUser);
        Task<WorkOrderRoutingUtilityDto> UpdateUtilityAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingUtilityDto dto, string currentUser);
        Task<WorkOrderRoutingParallelDto> UpdateParallelAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingParallelDto dto, string currentUser);
        Task<WorkOrderRoutingAlternativeDto> UpdateAlternativeAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingAlternativeDto dto, string currentUser);

        /// <summary>
        /// The only delete method for all four kinds, taking the shared key and the acting user.
        /// </summary>
        Task DeleteAsync(int docEntry, int lineNumber, int posId, int toolPositionId, string currentUser);
    }
}
