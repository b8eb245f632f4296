/*
 * Transport shape of an attendance report header, carrying the editable fields plus the creation
 * and change stamps.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.AttendanceReport;

public class AttendanceReportDto
{
    public required string ReportName { get; set; }

    public string? Description { get; set; }

    public string? ReportTitle { get; set; }

    public int AdditionalTyp { get; set; }

    public bool WeekSum { get; set; }

    public bool FootLine { get; set; }

    public string? AdditionalText1 { get; set; }

    public string? AdditionalText2 { get; set; }

    public string? AdditionalText3 { get; set; }

    /// <summary>
    /// Annotation-driven validation rejects values below 51, the same floor that
    /// AttendanceReportDomain.Validate enforces.
    /// </summary>
    [Range(51, int.MaxValue)]
    public int PrintZoom { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
