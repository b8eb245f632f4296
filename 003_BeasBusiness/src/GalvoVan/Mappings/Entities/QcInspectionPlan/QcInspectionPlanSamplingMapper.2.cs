using System.Linq.Expressions;

using BeasBusiness.Mappings.Common;
using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Mappings.Entities.QcInspectionPlan;

/// <summary>
/// Projection only; codes are trimmed because stored values may be padded, and Type is null-checked
/// first so a null column stays null instead of failing the trim. Info, quantities and audit fields
/// pass through untouched.
/// </summary>
internal static class QcInspectionPlanSamplingMapper {
    /// <summary>
    /// Expression for projecting a <see cref="QcInspectionPlanSamplingDB"/>
    /// onto the corresponding <see cref="QcInspectionPlanSamplingDto"/> row.
    /// Usable inside <c>.Select()</c> against an EF <c>IQueryable</c>.
    /// </summary>
    public static readonly Expression<Func<QcInspectionPlanSamplingDB, QcInspectionPlanSamplingDto>>
        FromDbToDto = db => new QcInspectionPlanSamplingDto {
            ItemCode = db.ItemCode.Trim(),
            CustomerId = db.CustomerId.Trim(),
            FromQuantity = db.FromQuantity,
            Type = db.Type == null ? null : db.Type.Trim(),
            SampleSize = db.SampleSize,
            Info = db.Info,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };
}
