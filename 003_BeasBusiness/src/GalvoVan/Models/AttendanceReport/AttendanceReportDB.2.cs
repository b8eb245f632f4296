using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.AttendanceReport;

/// <summary>
/// Every column is nullable here even though the domain model requires ReportName and non-null
/// values; mapping must supply defaults.
/// </summary>
[PermissionResource("attendance-reports", Category = "Master Data", Module = "Attendance")]
[Table("BEAS_PERS_ANWREPORT")]
[Auditable("AttendanceReport", Category = "Attendance")]
internal class AttendanceReportDB
{
    [Key]
    [Column("ReportName")]
    [StringLength(20)]
    public string? ReportName { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("REPORTTITLE")]
    [StringLength(255)]
    public string? ReportTitle { get; set; }

    [Column("ADDITIONALTYP")]
    public int? AdditionalTyp { get; set; }

    /// <summary>
    /// Stored as an int while the domain uses bool, so the mapping must convert in both directions.
    /// </summary>
    [Column("WEEKSUM")]
    public int? WeekSum { get; set; }

    /// <summary>
    /// Stored as an int while the domain uses bool, so the mapping must convert in both directions.
    /// </summary>
    [Column("FOOTLINE")]
    public int? FootLine { get; set; }

    [Column("ADDITIONALTEXT1")]
    [StringLength(20)]
    public string? AdditionalText1 { get; set; }

    [Column("ADDITIONALTEXT2")]
    [StringLength(20)]
    public string? AdditionalText2 { get; set; }

    [Column("ADDITIONALTEXT3")]
    [StringLength(20)]
    public string? AdditionalText3 { get; set; }

    /// <summary>
    /// Nullable column; the domain requires at least 51, so a null or smaller stored value fails
    /// Validate after mapping.
    /// </summary>
    [Column("PRINTZOOM")]
    public int? PrintZoom { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// Domain entity representing an AttendanceReport. Pure C# with no EF Core dependencies.
/// </summary>
internal class AttendanceReportDomain
{
    public required string ReportName { get; set; }
    public string? Description { get; set; }
    public string? ReportTitle { get; set; }
    /// <summary>
    /// Other values are not rejected by Validate.
    /// </summary>
    public int AdditionalTyp { get; set; } // 0 = Attendance periods only, 1 = Shifts and rules only, 2 = Both
    public bool WeekSum { get; set; }
    public bool FootLine { get; set; }
    public string? AdditionalText1 { get; set; }
    public string? AdditionalText2 { get; set; }
    public string? AdditionalText3 { get; set; }
    /// <summary>
    /// The lower bound matches the Range attribute on the DTO; there is no upper bound.
    /// </summary>
    public int PrintZoom { get; set; } // Must be >= 51

    /// <summary>
    /// Collects every rule failure and throws a single ValidationException joining all messages
    /// with spaces, so callers see all problems at once.
    /// </summary>
    public void Validate()
    {
        List<string> errors = [];

        // Catches null, empty and whitespace-only names; a name of spaces is rejected even though
        // its length is allowed.
        if (string.IsNullOrWhiteSpace(ReportName))
            errors.Add("Report name is required.");

        // The length limits mirror the StringLength values on the table columns, so values that
        // pass here also fit the database.
        if (ReportName != null && ReportName.Length > 20)
            errors.Add("Report name must not exceed 20 characters.");

        if (Description != null && Description.Length > 255)
            errors.Add("Description must not exceed 255 characters.");

        if (ReportTitle != null && ReportTitle.Length > 255)
            errors.Add("Report title must not exceed 255 characters.");

        if (AdditionalText1 != null && AdditionalText1.Length > 20)
            errors.Add("Additional text 1 must not exceed 20 characters.");

        if (AdditionalText2 != null && AdditionalText2.Length > 20)
            errors.Add("Additional text 2 must not exceed 20 characters.");

        if (AdditionalText3 != null && AdditionalText3.Length > 20)
            errors.Add("Additional text 3 must not exceed 20 characters.");

        // For example, 50 fails and 51 passes.
        if (PrintZoom < 51)
            errors.Add("Print zoom must be at least 51.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}

/// <summary>
/// Information-transfer object for serializing AttendanceReport data.
/// </summary>
public class AttendanceReportDto
{
    /// <summary>Name / code of the report (primary key, max 20 characters).</summary>
    public required string ReportName { get; set; }

    /// <summary>Free-text description of the report (max 255 characters).</summary>
    public string? Description { get; set; }

    /// <summary>Title displayed at the top of the report (max 255 characters).</summary>
    public string? ReportTitle { get; set; }

    /// <summary>0 = Attendance periods only, 1 = Shifts and rules only, 2 = Both.</summary>
    public int AdditionalTyp { get; set; }

    /// <summary>Whether a weekly total line is included.</summary>
    public bool WeekSum { get; set; }

    /// <summary>Whether a footer line is included.</summary>
    public bool FootLine { get; set; }

    /// <summary>Optional additional text field 1 (max 20 characters).</summary>
    public string? AdditionalText1 { get; set; }

    /// <summary>Optional additional text field 2 (max 20 characters).</summary>
    public string? AdditionalText2 { get; set; }

    /// <summary>Optional additional text field 3 (max 20 characters).</summary>
    public string? AdditionalText3 { get; set; }

    /// <summary>Print zoom percentage — must be &gt;= 51.</summary>
    [Range(51, int.MaxValue)]
    public int PrintZoom { get; set; }

    /// <summary>Creation timestamp (set by the system).</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>User who created the record (set by the system).</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Last modification timestamp (set by the system).</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>User who last modified the record (set by the system).</summary>
    public string? ModifiedUser { get; set; }
}
