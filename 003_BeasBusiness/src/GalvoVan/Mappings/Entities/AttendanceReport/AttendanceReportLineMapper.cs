/*
 * Converts attendance report lines between three shapes: database rows, DTOs and domain objects.
 * Every shape carries nine numbered tab columns, each with a type and a text. Data moves from the
 * database row to the DTO and then to the domain object, or from the DTO back to a database row.
 * The database row needs a report name and line number that the DTO does not supply, so the caller
 * must pass them in.
 */
using System.Collections.Generic;
using BeasBusiness.Models.AttendanceReport;

namespace BeasBusiness.Mappings.Entities.AttendanceReport
{
    internal static class AttendanceReportLineMapper
    {
        /// <summary>
        /// LineNumber is copied, but ReportName is not, so the DTO cannot tell which report it
        /// belongs to. A null TypId becomes 100.
        /// </summary>
        public static AttendanceReportLineDto ToDto(AttendanceReportLineDB db)
        {
            return new AttendanceReportLineDto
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
                Tab9Text = db.Tab9Text
            };
        }

        /// <summary>
        /// Only TypId and the nine texts are kept. The Tab*Typ values and LineNumber are dropped,
        /// so this direction cannot be reversed.
        /// </summary>
        public static AttendanceReportLineDomain FromDtoToDomain(AttendanceReportLineDto dto)
        {
            return new AttendanceReportLineDomain
            {
                TypId = dto.TypId,
                Texts = new List<string>(9)
                {
                    dto.Tab1Text,
                    dto.Tab2Text,
                    dto.Tab3Text,
                    dto.Tab4Text,
                    dto.Tab5Text,
                    dto.Tab6Text,
                    dto.Tab7Text,
                    dto.Tab8Text,
                    dto.Tab9Text
                }
            };
        }

        /// <summary>
        /// The report key and line number come from the arguments, not from dto.LineNumber. A line
        /// that is moved or renumbered is stored under whatever position the caller passes.
        /// </summary>
        public static AttendanceReportLineDB FromDtoToDb(AttendanceReportLineDto dto, string reportName, int lineNumber)
        {
            return new AttendanceReportLineDB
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
                Tab9Text = dto.Tab9Text
            };
        }
    }
}
