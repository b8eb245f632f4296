/*
 * Maps attendance report headers from database row to DTO, DTO to domain, and domain back to a
 * database row. The DTO mapping exists both as an expression tree for queryable projections and as
 * a delegate compiled from it for in-memory rows. Integer flag columns become booleans on the way
 * in and 1/0 on the way out. The audit timestamps and users reach the DTO but are not passed on to
 * the domain or new rows.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.AttendanceReport;

namespace BeasBusiness.Mappings.Entities.AttendanceReport;

internal static class AttendanceReportMapper
{
    /// <summary>
    /// ReportName is trimmed without a null check, so the compiled delegate needs a non-null name.
    /// Only a flag value of 1 reads as true; 2 or null read as false. A missing AdditionalTyp gives
    /// 0 and a missing PrintZoom gives 100.
    /// </summary>
    public static readonly Expression<Func<AttendanceReportDB, AttendanceReportDto>> FromDbToDto = db =>
        new AttendanceReportDto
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
            ModifiedUser = db.ModifiedUser,
        };

    /// <summary>
    /// The expression is compiled once, when the class is initialised, and the delegate is reused
    /// for every call.
    /// </summary>
    public static readonly Func<AttendanceReportDB, AttendanceReportDto> CompiledFromDbToDto = FromDbToDto.Compile();

    public static AttendanceReportDomain FromDtoToDomain(AttendanceReportDto dto) =>
        new()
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
            PrintZoom = dto.PrintZoom,
        };

    /// <summary>
    /// A stored WeekSum of 2 reads as true and is written back as 1.
    /// </summary>
    public static AttendanceReportDB FromDomainToDb(AttendanceReportDomain domain) =>
        new()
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
            PrintZoom = domain.PrintZoom,
        };
}
