/*
 * Transport shape of one layout line, with its number, its type and nine flat cell type and text
 * pairs mirroring the entity columns.
 */
namespace BeasBusiness.Models.AttendanceReport;

public class AttendanceReportLineDto
{
    /// <summary>
    /// LineNumber orders the line within its report.
    /// </summary>
    public int LineNumber { get; set; }

    public int TypId { get; set; }

    /// <summary>
    /// A nullable cell type allows the cell to carry no type code at all.
    /// </summary>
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
