/*
 * Declares access to the sampling rows of an inspection plan, keyed by item code and a
 * from-quantity.
 */
using BeasBusiness.Models.QcInspectionPlan;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Stichproben eines Prüfplans je Ab-Menge.
    /// </summary>
    public interface IQcInspectionPlanSamplingsRepository
    {
        IQueryable<QcInspectionPlanSamplingDto> Get();

        /// <summary>
        /// The from-quantity is part of the key, so one item can have several sampling rows, one
        /// for each starting quantity.
        /// </summary>
        Task<QcInspectionPlanSamplingDto?> GetByKeyAsync(string itemCode, decimal fromQuantity);

        Task<QcInspectionPlanSamplingDto> CreateAsync(QcInspectionPlanSamplingDto dto, string currentUser);

        Task<QcInspectionPlanSamplingDto?> UpdateAsync(string itemCode, decimal fromQuantity, QcInspectionPlanSamplingDto dto, string currentUser);

        Task DeleteAsync(string itemCode, decimal fromQuantity);
    }
}
