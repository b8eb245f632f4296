/*
 * Entity mapping one layout line of BEAS_PERS_ANWREPORT_LINE, keyed by ReportName together with
 * LineNumber. Each line has a type, a colour and nine cells, and every cell is a type code plus up
 * to 200 characters of text. It is not audited, because its lines are replaced in bulk and the
 * table has no audit columns. It declares no permission resource of its own, since the
 * 'attendance-reports' resource covers it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.AttendanceReport;

[Table("BEAS_PERS_ANWREPORT_LINE")]
[PrimaryKey(nameof(ReportName), nameof(LineNumber))]
[NotAuditable("Bulk-replaced layout detail; no audit columns on the table")]
[NoPermissionResource("Covered by 'attendance-reports'")]
internal class AttendanceReportLineDB
{
    [Column("ReportName")]
    [StringLength(20)]
    public string? ReportName { get; set; }

    /// <summary>
    /// Together with ReportName it forms the composite key, so a number must be unique within one
    /// report.
    /// </summary>
    [Column("LineNumber")]
    public int LineNumber { get; set; }

    [Column("TYP_ID")]
    public int? TypId { get; set; }

    [Column("COLOR_ID")]
    public int? ColorId { get; set; }

    /// <summary>
    /// The TabN_TYP and TabN_TEXT pairs repeat for cells 1 through 9, and each pair maps to its own
    /// columns.
    /// </summary>
    [Column("TAB1_TYP")]
    public int? Tab1Typ { get; set; }

    [Column("TAB1_TEXT")]
    [StringLength(200)]
    public string? Tab1Text { get; set; }

    [Column("TAB2_TYP")]
    public int? Tab2Typ { get; set; }

    [Column("TAB2_TEXT")]
    [StringLength(200)]
    public string? Tab2Text { get; set; }

    [Column("TAB3_TYP")]
    public int? Tab3Typ { get; set; }

    [Column("TAB3_TEXT")]
    [StringLength(200)]
    public string? Tab3Text { get; set; }

    [Column("TAB4_TYP")]
    public int? Tab4Typ { get; set; }

    [Column("TAB4_TEXT")]
    [StringLength(200)]
    public string? Tab4Text { get; set; }

    [Column("TAB5_TYP")]
    public int? Tab5Typ { get; set; }

    [Column("TAB5_TEXT")]
    [StringLength(200)]
    public string? Tab5Text { get; set; }

    [Column("TAB6_TYP")]
    public int? Tab6Typ { get; set; }

    [Column("TAB6_TEXT")]
    [StringLength(200)]
    public string? Tab6Text { get; set; }

    [Column("TAB7_TYP")]
    public int? Tab7Typ { get; set; }

    [Column("TAB7_TEXT")]
    [StringLength(200)]
    public string? Tab7Text { get; set; }

    [Column("TAB8_TYP")]
    public int? Tab8Typ { get; set; }

    [Column("TAB8_TEXT")]
    [StringLength(200)]
    public string? Tab8Text { get; set; }

    [Column("TAB9_TYP")]
    public int? Tab9Typ { get; set; }

    [Column("TAB9_TEXT")]
    [StringLength(200)]
    public string? Tab9Text { get; set; }
}
