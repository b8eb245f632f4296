/*
 * Business form of an attendance report header: the two entity int flags become bools here, and
 * Validate checks the fields before saving.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.AttendanceReport;

internal class AttendanceReportDomain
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

    public int PrintZoom { get; set; }

    /// <summary>
    /// Collects every failure before throwing, then raises one ValidationException whose messages
    /// are joined by spaces. For example, a blank name with PrintZoom 50 gives "Report name is
    /// required. Print zoom must be at least 51."
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(ReportName))
            errors.Add("Report name is required.");
        // The property pattern skips null, so each length check only applies to text that is
        // present.
        if (ReportName is { Length: > 20 })
            errors.Add("Report name must not exceed 20 characters.");
        if (Description is { Length: > 255 })
            errors.Add("Description must not exceed 255 characters.");
        if (ReportTitle is { Length: > 255 })
            errors.Add("Report title must not exceed 255 characters.");
        if (AdditionalText1 is { Length: > 20 })
            errors.Add("Additional text 1 must not exceed 20 characters.");
        if (AdditionalText2 is { Length: > 20 })
            errors.Add("Additional text 2 must not exceed 20 characters.");
        if (AdditionalText3 is { Length: > 20 })
            errors.Add("Additional text 3 must not exceed 20 characters.");
        // Both 0 and the int default fail this check, so a caller must always set PrintZoom
        // explicitly.
        if (PrintZoom < 51)
            errors.Add("Print zoom must be at least 51.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
