/*
 * Declares create, read, update and delete access to parallel inspection plans, each identified by
 * a four-part key of item and customer plus sub-item and sub-customer.
 */
using BeasBusiness.Models.QcInspectionPlan;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat parallele Prüfpläne.
    /// </summary>
    public interface IQcInspectionPlanParallelPlansRepository
    {
        IQueryable<QcInspectionPlanParallelPlanDto> Get();

        /// <summary>
        /// All four key parts are needed to find one row, and the nullable result means a lookup
        /// can return null.
        /// </summary>
        Task<QcInspectionPlanParallelPlanDto?> GetByKeyAsync(string itemCode, string customerId, string subItemCode, string subCustomerId);

        Task<QcInspectionPlanParallelPlanDto> CreateAsync(QcInspectionPlanParallelPlanDto dto, string currentUser);

        Task<QcInspectionPlanParallelPlanDto?> UpdateAsync(string itemCode, string customerId, string subItemCode, string subCustomerId, QcInspectionPlanParallelPlanDto dto, string currentUser);

        Task DeleteAsync(string itemCode, string customerId, string subItemCode, string subCustomerId);
    }
}
