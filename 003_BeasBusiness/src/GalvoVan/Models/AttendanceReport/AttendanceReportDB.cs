using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.AttendanceReport;

/// <summary>
/// Entity for a report layout header; its lines live in BEAS_PERS_ANWREPORT_LINE under the same
/// ReportName. Lengths here mirror the column sizes, so a longer value is rejected by the database
/// rather than truncated.
/// </summary>
[Table("BEAS_PERS_ANWREPORT")]
[PermissionResource("attendance-reports", Category = "Master Data", Module = "Attendance")]
[Auditable("AttendanceReport", Category = "Attendance")]
internal class AttendanceReportDB
{
    [Key]
    [Column("ReportName")]
    [StringLength(20)]
    public string? ReportName { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string Description { get; set; }

    [Column("REPORTTITLE")]
    [StringLength(255)]
    public string ReportTitle { get; set; }

    /// <summary>
    /// WeekSum and FootLine are stored as nullable ints while the domain and DTO expose bools, so
    /// mapping has to choose how null and non-zero values read.
    /// </summary>
    [Column("ADDITIONALTYP")]
    public int? AdditionalTyp { get; set; }

    [Column("WEEKSUM")]
    public int? WeekSum { get; set; }

    [Column("FOOTLINE")]
    public int? FootLine { get; set; }

    [Column("ADDITIONALTEXT1")]
    [StringLength(20)]
    public string AdditionalText1 { get; set; }

    [Column("ADDITIONALTEXT2")]
    [StringLength(20)]
    public string AdditionalText2 { get; set; }

    [Column("ADDITIONALTEXT3")]
    [StringLength(20)]
    public string AdditionalText3 { get; set; }

    [Column("PRINTZOOM")]
    public int? PrintZoom { get; set; }

    /// <summary>
    /// ERF* columns hold creation stamp and user, AND* columns the last change; the DTO carries
    /// both back to the client.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string ModifiedUser { get; set; }
}
