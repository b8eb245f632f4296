/*
 * Declares access to inspection plan headers, keyed by item code and customer id, plus a
 * cross-reference query for one plan.
 */
using BeasBusiness.Models.QcInspectionPlan;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat QSC-Prüfplan-Kopfzeile (Planstammdaten).
    /// </summary>
    public interface IQcInspectionPlansRepository
    {
        IQueryable<QcInspectionPlanDto> Get();

        /// <summary>
        /// Positions and parallel plans use this same item and customer pair as the first part of
        /// their keys.
        /// </summary>
        Task<QcInspectionPlanDto?> GetByKeyAsync(string itemCode, string customerId);

        Task<QcInspectionPlanDto> CreateAsync(QcInspectionPlanDto dto, string currentUser);

        Task<QcInspectionPlanDto?> UpdateAsync(string itemCode, string customerId, QcInspectionPlanDto dto, string currentUser);

        Task DeleteAsync(string itemCode, string customerId);
        Task<QcInspectionPlanCrossReferenceDto> GetCrossReferenceAsync(string itemCode, string customerId);
    }
}
