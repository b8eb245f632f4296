/*
 * Every operation addresses one maintenance order occurrence by the triple maintenanceNumber,
 * planId and docEntry, the same key IMaintenanceOrdersRepository uses, and takes the acting user.
 * Each create call returns the shared MaintenanceOrderDocumentResultDto type.
 */
using System.Threading.Tasks;

using BeasBusiness.Models.Resource.MaintenanceOrder;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Create operations for the per-occurrence maintenance-order documents
    /// (Work order / Service Call / Activity / Interruption).
    /// </summary>
    public interface IMaintenanceOrderDocumentsRepository
    {
        Task<MaintenanceOrderDocumentResultDto> CreateWorkOrderAsync(int maintenanceNumber, string planId, int docEntry, string currentUser);
        Task<MaintenanceOrderDocumentResultDto> CreateServiceCallAsync(int maintenanceNumber, string planId, int docEntry, string currentUser);
        Task<MaintenanceOrderDocumentResultDto> CreateActivityAsync(int maintenanceNumber, string planId, int docEntry, string currentUser);

        Task<MaintenanceOrderDocumentResultDto> CreateInterruptionAsync(int maintenanceNumber, string planId, int docEntry, string currentUser);
        /// <summary>
        /// Overload that also accepts an interruption request DTO; the other overload takes only
        /// the occurrence key and the acting user.
        /// </summary>
        Task<MaintenanceOrderDocumentResultDto> CreateInterruptionAsync(int maintenanceNumber, string planId, int docEntry, MaintenanceOrderInterruptionRequestDto request, string currentUser);

        /// <summary>
        /// Uses the same occurrence key as the create calls but returns no result object.
        /// </summary>
        Task CloseLinkedDocumentsAsync(int maintenanceNumber, string planId, int docEntry, string currentUser);
    }
}
