/*
 * Converts attendance report lines between database rows, DTOs and domain objects. The DTO is the
 * hub: database rows become DTOs, and DTOs become either domain objects or new database rows. The
 * domain form keeps only the type id and the nine tab texts, in tab order. The tab types are
 * dropped from the domain form.
 */
using System.Runtime.InteropServices;
using System.Linq.Expressions;
using BeasBusiness.Models.AttendanceReport;

namespace BeasBusiness.Mappings.Entities.AttendanceReport;

internal static class AttendanceReportLineMapper
{
    /// <summary>
    /// A null TypId becomes 100, so the DTO always carries a type id.
    /// </summary>
    public static AttendanceReportLineDto ToDto(AttendanceReportLineDB db) =>
        new()
        {
            LineNumber = db.LineNumber,
            TypId = db.TypId ?? 100,
            Tab1Typ = db.Tab1Typ,
            Tab1Text = db.Tab1Text,
            Tab2Typ = db.Tab2Typ,
            Tab2Text = db.Tab2Text,
            Tab3Typ = db.Tab3Typ,
            Tab3Text = db.Tab3Text,
            Tab4Typ = db.Tab4Typ,
            Tab4Text = db.Tab4Text,
            Tab5Typ = db.Tab5Typ,
            Tab5Text = db.Tab5Text,
            Tab6Typ = db.Tab6Typ,
            Tab6Text = db.Tab6Text,
            Tab7Typ = db.Tab7Typ,
            Tab7Text = db.Tab7Text,
            Tab8Typ = db.Tab8Typ,
            Tab8Text = db.Tab8Text,
            Tab9Typ = db.Tab9Typ,
            Tab9Text = db.Tab9Text,
        };

    public static AttendanceReportLineDomain FromDtoToDomain(AttendanceReportLineDto dto)
    {
        // The list gets capacity 9, then SetCount makes its Count 9, so AsSpan exposes nine
        // writable slots of the backing array. Without SetCount the span would be empty and
        // span[0] would throw. Slot i holds the text of tab i+1; for example, Tab3Text lands at
        // index 2.
        var texts = new List<string>(9);
        CollectionsMarshal.SetCount(texts, 9);
        var span = CollectionsMarshal.AsSpan(texts);
        span[0] = dto.Tab1Text;
        span[1] = dto.Tab2Text;
        span[2] = dto.Tab3Text;
        span[3] = dto.Tab4Text;
        span[4] = dto.Tab5Text;
        span[5] = dto.Tab6Text;
        span[6] = dto.Tab7Text;
        span[7] = dto.Tab8Text;
        span[8] = dto.Tab9Text;
        return new AttendanceReportLineDomain
        {
            TypId = dto.TypId,
            Texts = texts,
        };
    }

    public static AttendanceReportLineDB FromDtoToDb(
        AttendanceReportLineDto dto,
        string reportName,
        int lineNumber
    ) =>
        new()
        {
            ReportName = reportName,
            LineNumber = lineNumber,
            TypId = dto.TypId,
            Tab1Typ = dto.Tab1Typ,
            Tab1Text = dto.Tab1Text,
            Tab2Typ = dto.Tab2Typ,
            Tab2Text = dto.Tab2Text,
            Tab3Typ = dto.Tab3Typ,
            Tab3Text = dto.Tab3Text,
            Tab4Typ = dto.Tab4Typ,
            Tab4Text = dto.Tab4Text,
            Tab5Typ = dto.Tab5Typ,
            Tab5Text = dto.Tab5Text,
            Tab6Typ = dto.Tab6Typ,
            Tab6Text = dto.Tab6Text,
            Tab7Typ = dto.Tab7Typ,
            Tab7Text = dto.Tab7Text,
            Tab8Typ = dto.Tab8Typ,
            Tab8Text = dto.Tab8Text,
            Tab9Typ = dto.Tab9Typ,
            Tab9Text = dto.Tab9Text,
        };
}
