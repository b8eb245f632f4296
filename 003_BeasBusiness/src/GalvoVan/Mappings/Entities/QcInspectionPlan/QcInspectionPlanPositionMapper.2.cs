/*
 * Converts a QcInspectionPlanPositionDB row into a QcInspectionPlanPositionDto by trimming
 * whitespace from most of its string codes and copying every other value unchanged. The mapping is
 * kept as an expression tree instead of a plain delegate. That lets it be passed to an IQueryable
 * Select, so a LINQ provider can translate it into the query, or be compiled with Compile() and
 * run on objects in memory.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.QcInspectionPlan;

namespace BeasBusiness.Mappings.Entities.QcInspectionPlan
{
    /// <summary>
    /// Has one static, read-only mapping and keeps no per-call state, so that one expression
    /// instance can be reused by any number of queries.
    /// </summary>
    internal static class QcInspectionPlanPositionMapper
    {
        /// <summary>
        /// ItemCode and CustomerId are trimmed with no null check, so when this expression is
        /// compiled and run in memory each must be non-null, or Trim throws a
        /// NullReferenceException. Every other trimmed field tests for null first and passes null
        /// through. For example, a Type of "A  " becomes "A", while a null Type stays null. Fields
        /// mapped without Trim are copied as they stand.
        /// </summary>
        public static readonly Expression<Func<QcInspectionPlanPositionDB, QcInspectionPlanPositionDto>> FromDbToDto =
            db => new QcInspectionPlanPositionDto
            {
                ItemCode = db.ItemCode.Trim(),
                CustomerId = db.CustomerId.Trim(),
                PositionId = db.PositionId,
                PositionText = db.PositionText,
                SortId = db.SortId,
                QualityStandardId = db.QualityStandardId == null ? null : db.QualityStandardId.Trim(),
                Description = db.Description,
                Type = db.Type == null ? null : db.Type.Trim(),
                TargetValue = db.TargetValue,
                UnitOfMeasure = db.UnitOfMeasure == null ? null : db.UnitOfMeasure.Trim(),
                MinValue = db.MinValue,
                MaxValue = db.MaxValue,
                Relevant = db.Relevant == null ? null : db.Relevant.Trim(),
                PrintFlag = db.PrintFlag == null ? null : db.PrintFlag.Trim(),
                ToolId = db.ToolId == null ? null : db.ToolId.Trim(),
                GroupId = db.GroupId == null ? null : db.GroupId.Trim(),
                Bitmap = db.Bitmap,
                ColorId = db.ColorId,
                ManualRelease = db.ManualRelease,
                ReleaseAutomatic = db.ReleaseAutomatic,
                QcPickList = db.QcPickList,
                Condition = db.Condition,
                RuleId = db.RuleId == null ? null : db.RuleId.Trim(),
                CardCode = db.CardCode == null ? null : db.CardCode.Trim(),
                OnlyAllPoReceipt = db.OnlyAllPoReceipt,
                OnlyAllMeasuredPosition = db.OnlyAllMeasuredPosition,
                AllwaysAfterError = db.AllwaysAfterError,
                UDF1 = db.UDF1 == null ? null : db.UDF1.Trim(),
                UDF2 = db.UDF2 == null ? null : db.UDF2.Trim(),
                UDF3 = db.UDF3 == null ? null : db.UDF3.Trim(),
                UDF4 = db.UDF4 == null ? null : db.UDF4.Trim(),
                UDF5 = db.UDF5 == null ? null : db.UDF5.Trim(),
                UDF6 = db.UDF6 == null ? null : db.UDF6.Trim(),
                UDF7 = db.UDF7 == null ? null : db.UDF7.Trim(),
                UDF8 = db.UDF8 == null ? null : db.UDF8.Trim(),
                UDF9 = db.UDF9 == null ? null : db.UDF9.Trim(),
                UDF10 = db.UDF10 == null ? null : db.UDF10.Trim(),
                UDF11 = db.UDF11 == null ? null : db.UDF11.Trim(),
                UDF12 = db.UDF12 == null ? null : db.UDF12.Trim(),
                UDF13 = db.UDF13 == null ? null : db.UDF13.Trim(),
                UDF14 = db.UDF14 == null ? null : db.UDF14.Trim(),
                UDF15 = db.UDF15 == null ? null : db.UDF15.Trim(),
                Script = db.Script,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };
    }
}
