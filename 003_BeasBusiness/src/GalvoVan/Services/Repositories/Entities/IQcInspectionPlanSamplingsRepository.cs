using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for QC inspection plan sampling quantities (Probemengen,
/// BQC_O_CLPSP). A sampling row classifies a "von Menge" (from quantity) at
/// the plan item (item code only, without customer).
/// </summary>
public interface IQcInspectionPlanSamplingsRepository
{
    IQueryable<QcInspectionPlanSamplingDto> Get();
    /// <summary>
    /// The key pairs an item with a decimal from-quantity, so the value must match exactly for a
    /// lookup to hit.
    /// </summary>
    Task<QcInspectionPlanSamplingDto> GetByKeyAsync(string itemCode, decimal fromQuantity);
    Task<QcInspectionPlanSamplingDto> CreateAsync(QcInspectionPlanSamplingDto dto, string currentUser);
    /// <summary>
    /// The item and from-quantity in the parameters identify the row, apart from any values in the
    /// dto.
    /// </summary>
    Task<QcInspectionPlanSamplingDto> UpdateAsync(string itemCode, decimal fromQuantity, QcInspectionPlanSamplingDto dto, string currentUser);
    Task DeleteAsync(string itemCode, decimal fromQuantity);
}
