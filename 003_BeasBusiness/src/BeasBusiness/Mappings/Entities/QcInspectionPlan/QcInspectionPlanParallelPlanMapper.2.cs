/*
 * Builds an expression tree that turns a stored parallel-plan row into its DTO. It trims the key
 * and code strings and copies the description, dates and audit fields as they are. Because it is
 * an expression rather than a delegate, a LINQ provider can translate it inside a query, or it can
 * be compiled for in-memory use.
 */
using BeasBusiness.Models.QcInspectionPlan;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.QcInspectionPlan
{
    /// <summary>
    /// Mapper f?r QC Inspektionsplanung-Parallelpl?ne
    /// </summary>
    internal static class QcInspectionPlanParallelPlanMapper
    {
        /// <summary>
        /// The four key strings are trimmed without a null check, so they must be non-null when the
        /// compiled form runs in memory. CardCode and RuleId stay null instead of throwing.
        /// </summary>
        public static readonly Expression<Func<QcInspectionPlanParallelPlanDB, QcInspectionPlanParallelPlanDto>> FromDbToDto =
            db => new QcInspectionPlanParallelPlanDto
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
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };
    }
}
