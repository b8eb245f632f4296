/*
 * Builds sampling-plan DTOs from rows as an expression tree, trimming the text keys and copying
 * quantities, sample size, info and audit fields unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Mappings.Entities.QcInspectionPlan;

internal static class QcInspectionPlanSamplingMapper {
    /// <summary>
    /// Type may be null and is trimmed only when present, while item and customer codes are trimmed
    /// with no null check.
    /// </summary>
    public static readonly Expression<Func<QcInspectionPlanSamplingDB, QcInspectionPlanSamplingDto>> FromDbToDto =
        db => new QcInspectionPlanSamplingDto {
            ItemCode = db.ItemCode!.Trim(),
            CustomerId = db.CustomerId!.Trim(),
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
