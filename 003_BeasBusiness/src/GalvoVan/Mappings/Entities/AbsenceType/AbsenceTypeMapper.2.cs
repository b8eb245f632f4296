/*
 * Converts absence types between three shapes: database row, DTO and domain object. Rows become
 * DTOs through an expression tree that decodes the stored flag columns into booleans, and that
 * tree is also compiled once for in-memory use. DTOs become domain objects by plain copying, and
 * domain objects become rows by encoding those booleans back into flag values. Creation and
 * modification stamps stop at the DTO and are not carried into the domain object or the row built
 * from it.
 */
using BeasBusiness.Models.AbsenceType;

namespace BeasBusiness.Mappings.Entities.AbsenceType
{
    internal static class AbsenceTypeMapper
    {
        /// <summary>
        /// The identifier is trimmed, so "A1  " becomes "A1". A flag is true only for exactly "J"
        /// after trimming, or for exactly 1, so "N", null or a stored 2 all yield false.
        /// </summary>
        public static readonly System.Linq.Expressions.Expression<Func<AbsenceTypeDB, AbsenceTypeDto>> FromDbToDto = db => new AbsenceTypeDto
        {
            AbsenceReasonId = db.AbsenceReasonId.Trim(),
            Description = db.Description,
            PaidPercent = db.PaidPercent,
            SickPercent = db.SickPercent,
            VacationPercent = db.VacationPercent,
            TrainingPercent = db.TrainingPercent,
            HoursType = db.HoursType,
            Hours = db.Hours,

            PlanToActual = db.AddSollStd != null && db.AddSollStd.Trim() == "J",
            ConsiderAttendance = db.AnwBeachtung == 1,
            DayOff = db.FreeOfWork == 1,
            Available = db.IfAvailable == 1,
            Locked = db.Locked == 1,

            WageType1 = db.WageType1,
            WageType1Pc = db.WageType1Pc,
            WageType2 = db.WageType2,
            WageType2Pc = db.WageType2Pc,
            Color = db.Color,
            BitmapId = db.BitmapId,

            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,

            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

        /// <summary>
        /// Compiled when the class initializes, so repeated in-memory mappings reuse one delegate
        /// that follows the same rules as the expression.
        /// </summary>
        public static readonly Func<AbsenceTypeDB, AbsenceTypeDto> CompiledFromDbToDto = FromDbToDto.Compile();

        /// <summary>
        /// Copies each business field unchanged, with no trimming or validation; the audit
        /// timestamps and users on the DTO are dropped.
        /// </summary>
        public static AbsenceTypeDomain FromDtoToDomain(AbsenceTypeDto dto)
        {
            return new AbsenceTypeDomain
            {
                AbsenceReasonId = dto.AbsenceReasonId,
                Description = dto.Description,
                PaidPercent = dto.PaidPercent,
                SickPercent = dto.SickPercent,
                VacationPercent = dto.VacationPercent,
                TrainingPercent = dto.TrainingPercent,
                HoursType = dto.HoursType,
                Hours = dto.Hours,
                PlanToActual = dto.PlanToActual,
                ConsiderAttendance = dto.ConsiderAttendance,
                DayOff = dto.DayOff,
                Available = dto.Available,
                Locked = dto.Locked,
                WageType1 = dto.WageType1,
                WageType1Pc = dto.WageType1Pc,
                WageType2 = dto.WageType2,
                WageType2Pc = dto.WageType2Pc,
                Color = dto.Color,
                BitmapId = dto.BitmapId,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4
            };
        }

        /// <summary>
        /// Encodes the booleans as "J"/"N" for plan-to-actual, short 1/0 for attendance and day
        /// off, and int 1/0 for availability and lock. A row read with a flag of 2 therefore comes
        /// back written as 0.
        /// </summary>
        public static AbsenceTypeDB FromDomainToDb(AbsenceTypeDomain domain)
        {
            return new AbsenceTypeDB
            {
                AbsenceReasonId = domain.AbsenceReasonId,
                Description = domain.Description,
                PaidPercent = domain.PaidPercent,
                SickPercent = domain.SickPercent,
                VacationPercent = domain.VacationPercent,
                TrainingPercent = domain.TrainingPercent,
                HoursType = domain.HoursType,
                Hours = domain.Hours,

                AddSollStd = domain.PlanToActual ? "J" : "N",
                AnwBeachtung = (short)(domain.ConsiderAttendance ? 1 : 0),
                FreeOfWork = (short)(domain.DayOff ? 1 : 0),
                IfAvailable = domain.Available ? 1 : 0,
                Locked = domain.Locked ? 1 : 0,

                WageType1 = domain.WageType1,
                WageType1Pc = domain.WageType1Pc,
                WageType2 = domain.WageType2,
                WageType2Pc = domain.WageType2Pc,
                Color = domain.Color,
                BitmapId = domain.BitmapId,

                UDF1 = domain.UDF1,
                UDF2 = domain.UDF2,
                UDF3 = domain.UDF3,
                UDF4 = domain.UDF4
            };
        }
    }
}
