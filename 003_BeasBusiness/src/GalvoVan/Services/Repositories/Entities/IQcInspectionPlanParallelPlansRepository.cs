using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for QC inspection plan parallel plans (Parallelprüfpläne,
/// BQC_O_CLPAR). A parallel plan links an item+customer combination to an
/// alternative (sub) item+customer combination.
/// </summary>
public interface IQcInspectionPlanParallelPlansRepository
{
    IQueryable<QcInspectionPlanParallelPlanDto> Get();
    /// <summary>
    /// The key has four parts: item, customer, sub item and sub customer, and all four must be
    /// given together.
    /// </summary>
    Task<QcInspectionPlanParallelPlanDto> GetByKeyAsync(string itemCode, string customerId, string subItemCode, string subCustomerId);
    Task<QcInspectionPlanParallelPlanDto> CreateAsync(QcInspectionPlanParallelPlanDto dto, string currentUser);
    /// <summary>
    /// The four-part key selects the row to change, and the dto carries the new values.
    /// </summary>
    Task<QcInspectionPlanParallelPlanDto> UpdateAsync(string itemCode, string customerId, string subItemCode, string subCustomerId, QcInspectionPlanParallelPlanDto dto, string currentUser);
    /// <summary>
    /// Delete takes the same four-part key that is used for lookup and for update.
    /// </summary>
    Task DeleteAsync(string itemCode, string customerId, string subItemCode, string subCustomerId);
}
