/*
 * Carries one attendance report line as flat fields: a line number, a non-nullable TypId and nine
 * nullable type-and-text pairs matching AttendanceReportLineDB. It has no ColorId and no
 * ReportName, so it does not say which report the line belongs to.
 */
namespace BeasBusiness.Models.AttendanceReport
{
    #region DTO

    public class AttendanceReportLineDto
    {
        public int LineNumber { get; set; }
        public int TypId { get; set; }
        public int? Tab1Typ { get; set; }
        public string? Tab1Text { get; set; }
        public int? Tab2Typ { get; set; }
        public string? Tab2Text { get; set; }
        public int? Tab3Typ { get; set; }
        public string? Tab3Text { get; set; }
        public int? Tab4Typ { get; set; }
        public string? Tab4Text { get; set; }
        public int? Tab5Typ { get; set; }
        public string? Tab5Text { get; set; }
        public int? Tab6Typ { get; set; }
        public string? Tab6Text { get; set; }
        public int? Tab7Typ { get; set; }
        public string? Tab7Text { get; set; }
        public int? Tab8Typ { get; set; }
        public string? Tab8Text { get; set; }
        public int? Tab9Typ { get; set; }
        public string? Tab9Text { get; set; }
    }

    #endregion
}
