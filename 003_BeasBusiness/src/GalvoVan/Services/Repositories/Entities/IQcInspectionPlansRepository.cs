using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for QC inspection plans (Prüfpläne, BQC_O_CLPAP). An inspection
/// plan is identified by item code and customer id.
/// </summary>
public interface IQcInspectionPlansRepository
{
    IQueryable<QcInspectionPlanDto> Get();
    /// <summary>
    /// A plan is keyed by item code together with customer id.
    /// </summary>
    Task<QcInspectionPlanDto> GetByKeyAsync(string itemCode, string customerId);
    Task<QcInspectionPlanDto> CreateAsync(QcInspectionPlanDto dto, string currentUser);
    Task<QcInspectionPlanDto> UpdateAsync(string itemCode, string customerId, QcInspectionPlanDto dto, string currentUser);
    Task DeleteAsync(string itemCode, string customerId);

    /// <summary>
    /// Cross references of an inspection plan (Von/Mit Querverweis).
    /// </summary>
    Task<QcInspectionPlanCrossReferenceDto> GetCrossReferenceAsync(string itemCode, string customerId);
}
