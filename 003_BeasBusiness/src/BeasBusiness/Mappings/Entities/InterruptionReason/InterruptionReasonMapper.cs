/*
 * Maps interruption reasons both ways. Reading treats "J" or "Y" as true for the text flags and 1
 * for the integer flags. Writing emits "J"/"N" and 1/0, so a row read and written back keeps its
 * meaning, but a stored "Y" becomes "J". ApplyDtoToDb leaves ReasonId and the created and modified
 * fields untouched.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.InterruptionReason;

namespace BeasBusiness.Mappings.Entities.InterruptionReason
{
    internal static class InterruptionReasonMapper
    {
        /// <summary>
        /// Any other flag text, including null or a lowercase "j", reads as false.
        /// DontStopTimeCounter and CreateMaintenance are true only for exactly 1, so 2 reads as
        /// false.
        /// </summary>
        public static readonly Expression<Func<InterruptionReasonDB, InterruptionReasonDto>> FromDbToDto = db => new InterruptionReasonDto
        {
            ReasonId = db.ReasonId.Trim(),
            Description = db.Description,
            AllowChanges = db.AllowChanges == "J" || db.AllowChanges == "Y",
            Active = db.Active == "J" || db.Active == "Y",
            FilterBaseType = db.FilterBaseType,
            FilterProductionType = db.FilterProductionType,
            FilterResourceId = db.FilterResourceId,
            FilterPersonId = db.FilterPersonId,
            DontStopTimeCounter = db.DontStopTimeCounter == 1,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            BitmapName = db.BitmapName,
            CreateMaintenance = db.CreateMaintenance == 1,
            Color = db.Color,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

        /// <summary>
        /// Overwrites every editable column in place, null DTO values included, so a partly filled
        /// DTO clears the columns it leaves empty.
        /// </summary>
        public static void ApplyDtoToDb(InterruptionReasonDto dto, InterruptionReasonDB db)
        {
            db.Description = dto.Description;
            db.AllowChanges = dto.AllowChanges ? "J" : "N";
            db.Active = dto.Active ? "J" : "N";
            db.FilterBaseType = dto.FilterBaseType;
            db.FilterProductionType = dto.FilterProductionType;
            db.FilterResourceId = dto.FilterResourceId;
            db.FilterPersonId = dto.FilterPersonId;
            db.DontStopTimeCounter = dto.DontStopTimeCounter ? 1 : 0;
            db.UDF1 = dto.UDF1;
            db.UDF2 = dto.UDF2;
            db.UDF3 = dto.UDF3;
            db.UDF4 = dto.UDF4;
            db.BitmapName = dto.BitmapName;
            db.CreateMaintenance = dto.CreateMaintenance ? 1 : 0;
            db.Color = dto.Color;
        }
    }
}
