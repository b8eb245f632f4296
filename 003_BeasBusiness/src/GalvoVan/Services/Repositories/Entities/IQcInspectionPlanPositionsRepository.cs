using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for QC inspection plan positions (Prüfpositionen, BQC_O_CLPEP).
/// A position belongs to an inspection plan (Prüfplan) identified by item code
/// and customer id.
/// </summary>
public interface IQcInspectionPlanPositionsRepository
{
    IQueryable<QcInspectionPlanPositionDto> Get();
    /// <summary>
    /// A position is found by its plan key, which is item and customer, together with the position
    /// id.
    /// </summary>
    Task<QcInspectionPlanPositionDto> GetByKeyAsync(string itemCode, string customerId, int positionId);
    Task<QcInspectionPlanPositionDto> CreateAsync(QcInspectionPlanPositionDto dto, string currentUser);
    /// <summary>
    /// The plan key and the position id locate the row, and the dto carries the changes.
    /// </summary>
    Task<QcInspectionPlanPositionDto> UpdateAsync(string itemCode, string customerId, int positionId, QcInspectionPlanPositionDto dto, string currentUser);
    Task DeleteAsync(string itemCode, string customerId, int positionId);

    /// <summary>
    /// Renumbers the positions of the (item, customer) pattern.
    /// </summary>
    Task RenumberAsync(string itemCode, string customerId, string currentUser);
}
