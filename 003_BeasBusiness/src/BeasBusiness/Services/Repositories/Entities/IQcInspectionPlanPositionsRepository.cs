/*
 * Declares access to inspection plan positions, addressed by item, customer and position number,
 * plus a step that renumbers one plan's positions.
 */
using BeasBusiness.Models.QcInspectionPlan;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Prüfplanpositionen (je Merkmal).
    /// </summary>
    public interface IQcInspectionPlanPositionsRepository
    {
        IQueryable<QcInspectionPlanPositionDto> Get();

        /// <summary>
        /// The item and customer pair names the plan, and the position id picks the row within it.
        /// </summary>
        Task<QcInspectionPlanPositionDto?> GetByKeyAsync(string itemCode, string customerId, int positionId);

        Task<QcInspectionPlanPositionDto> CreateAsync(QcInspectionPlanPositionDto dto, string currentUser);

        /// <summary>
        /// The key fields are passed separately from the dto, and the result type is nullable.
        /// </summary>
        Task<QcInspectionPlanPositionDto?> UpdateAsync(string itemCode, string customerId, int positionId, QcInspectionPlanPositionDto dto, string currentUser);

        Task DeleteAsync(string itemCode, string customerId, int positionId);

        /// <summary>
        /// Nummeriert die Positionen eines Prüfplans neu.
        /// </summary>
        Task RenumberAsync(string itemCode, string customerId, string currentUser);
    }
}
