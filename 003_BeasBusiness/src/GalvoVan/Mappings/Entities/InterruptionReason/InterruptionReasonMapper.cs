/*
 * Projects an interruption reason row into its DTO as an expression tree, so a LINQ provider can
 * translate it into the query's select instead of running it in memory. Only ReasonId is trimmed.
 * Every other column, including Description, the filters, the four UDF values and the audit
 * fields, is copied unchanged.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.InterruptionReason;

namespace BeasBusiness.Mappings.Entities.InterruptionReason
{
    internal static class InterruptionReasonMapper
    {
        /// <summary>
        /// ReasonId is dereferenced for Trim, so when this expression is compiled and run in
        /// memory, a row with a null ReasonId throws NullReferenceException.
        /// </summary>
        public static readonly Expression<Func<InterruptionReasonDB, InterruptionReasonDto>> FromDbToDto = db =>
            new InterruptionReasonDto
            {
                ReasonId = db.ReasonId.Trim(),
                Description = db.Description,
                AllowChanges = db.AllowChanges,
                Active = db.Active,
                FilterBaseType = db.FilterBaseType,
                FilterProductionType = db.FilterProductionType,
                FilterResourceId = db.FilterResourceId,
                FilterPersonId = db.FilterPersonId,
                DontStopTimeCounter = db.DontStopTimeCounter,
                UDF1 = db.UDF1,
                UDF2 = db.UDF2,
                UDF3 = db.UDF3,
                UDF4 = db.UDF4,
                BitmapName = db.BitmapName,
                CreateMaintenance = db.CreateMaintenance,
                Color = db.Color,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };
    }
}
