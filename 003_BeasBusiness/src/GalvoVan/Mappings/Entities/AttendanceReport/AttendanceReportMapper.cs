/*
 * Maps attendance report headers between the database row, the DTO and the domain object. The
 * database to DTO step is kept as an expression, so a query provider can translate it, and also as
 * a compiled delegate for objects already in memory. Flags stored as integers become booleans in
 * the domain and are turned back into 1 or 0 when saved. The audit timestamps and user fields
 * reach the DTO but not the domain object or the row built from it.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.AttendanceReport;

namespace BeasBusiness.Mappings.Entities.AttendanceReport
{
    internal static class AttendanceReportMapper
    {
        /// <summary>
        /// The name is trimmed, so "ABC   " becomes "ABC". Only the value 1 turns WeekSum or
        /// FootLine true, and any other stored value reads as false. A null AdditionalTyp becomes 0
        /// and a null PrintZoom becomes 100.
        /// </summary>
        public static readonly Expression<Func<AttendanceReportDB, AttendanceReportDto>> FromDbToDto =
            db => new AttendanceReportDto
            {
                ReportName = db.ReportName.Trim(),
                Description = db.Description,
                ReportTitle = db.ReportTitle,
                AdditionalTyp = db.AdditionalTyp ?? 0,
                WeekSum = db.WeekSum == 1,
                FootLine = db.FootLine == 1,
                AdditionalText1 = db.AdditionalText1,
                AdditionalText2 = db.AdditionalText2,
                AdditionalText3 = db.AdditionalText3,
                PrintZoom = db.PrintZoom ?? 100,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };

        /// <summary>
        /// Static field initializers run in textual order, so this field must stay below
        /// FromDbToDto. If it came first, Compile would be called on null.
        /// </summary>
        public static readonly Func<AttendanceReportDB, AttendanceReportDto> CompiledFromDbToDto =
            FromDbToDto.Compile();

        public static AttendanceReportDomain FromDtoToDomain(AttendanceReportDto dto)
        {
            return new AttendanceReportDomain
            {
                ReportName = dto.ReportName,
                Description = dto.Description,
                ReportTitle = dto.ReportTitle,
                AdditionalTyp = dto.AdditionalTyp,
                WeekSum = dto.WeekSum,
                FootLine = dto.FootLine,
                AdditionalText1 = dto.AdditionalText1,
                AdditionalText2 = dto.AdditionalText2,
                AdditionalText3 = dto.AdditionalText3,
                PrintZoom = dto.PrintZoom
            };
        }

        /// <summary>
        /// A true flag is stored as 1 and a false flag as 0, which matches the == 1 test on
        /// reading. Created and modified fields are left unset.
        /// </summary>
        public static AttendanceReportDB FromDomainToDb(AttendanceReportDomain domain)
        {
            return new AttendanceReportDB
            {
                ReportName = domain.ReportName,
                Description = domain.Description,
                ReportTitle = domain.ReportTitle,
                AdditionalTyp = domain.AdditionalTyp,
                WeekSum = domain.WeekSum ? 1 : 0,
                FootLine = domain.FootLine ? 1 : 0,
                AdditionalText1 = domain.AdditionalText1,
                AdditionalText2 = domain.AdditionalText2,
                AdditionalText3 = domain.AdditionalText3,
                PrintZoom = domain.PrintZoom
            };
        }
    }
}
