/*
 * Builds a parallel-plan DTO from a parallel-plan row and an optional sub-plan row, trimming the
 * key strings and copying description, dates and audit fields. It is an expression tree rather
 * than a compiled delegate, so a LINQ provider can translate it into a query projection.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Mappings.Entities.QcInspectionPlan;

internal static class QcInspectionPlanParallelPlanMapper
{
    /// <summary>
    /// Nullable values use explicit ternaries because expression trees cannot contain the ?.
    /// operator. When the sub-plan is null, all three sub-plan fields become null.
    /// </summary>
    public static readonly Expression<Func<QcInspectionPlanParallelPlanDB, QcInspectionPlanDB?, QcInspectionPlanParallelPlanDto>> FromDbToDto =
        (db, subPlan) => new QcInspectionPlanParallelPlanDto
        {
            ItemCode = db.ItemCode.Trim(),
            CustomerId = db.CustomerId.Trim(),
            SubItemCode = db.SubItemCode.Trim(),
            SubCustomerId = db.SubCustomerId.Trim(),
            Description = db.Description,
            FromDate = db.FromDate,
            ToDate = db.ToDate,
            CardCode = db.CardCode == null ? null : db.CardCode.Trim(),
            RuleId = db.RuleId == null ? null : db.RuleId.Trim(),
            SubPlanInfo = subPlan == null ? null : subPlan.Info,
            SubPlanBitmap = subPlan == null ? null : subPlan.Bitmap,
            SubPlanApproved = subPlan == null ? null : subPlan.QcReleased,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
}
