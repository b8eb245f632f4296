/*
 * Projects an interruption-reason database row onto a downtime-reason DTO. It is held as an
 * expression tree, so a LINQ provider can translate the projection into its query rather than run
 * it in memory.
 */
using BeasBusiness.Models.DowntimeReason;
using BeasBusiness.Models.InterruptionReason;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.DowntimeReason
{
    internal static class DowntimeReasonMapper
    {
        /// <summary>
        /// Only ReasonId is altered on the way: Trim strips leading and trailing whitespace, so a
        /// stored "  A1  " comes out as "A1". Every other member, including the created and
        /// modified audit fields, is copied unchanged, with UDF1–UDF4 landing in Udf1–Udf4.
        /// </summary>
        public static readonly Expression<Func<InterruptionReasonDB, DowntimeReasonDto>> FromDbToDto = db => new DowntimeReasonDto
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
            Udf1 = db.UDF1,
            Udf2 = db.UDF2,
            Udf3 = db.UDF3,
            Udf4 = db.UDF4,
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
