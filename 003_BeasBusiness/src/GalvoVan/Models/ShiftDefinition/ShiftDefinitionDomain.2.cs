/*
 * Holds a shift master together with its work-hour rows and provides a Validate step. Validate
 * checks every rule and appends each failure to a list, then throws once. A caller therefore sees
 * all problems together in a single ValidationException message, with the individual messages
 * joined by spaces.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// Domain-side aggregate: master + work-hour children.
/// </summary>
internal class ShiftDefinitionDomain
{
    public required string SchichtId { get; set; }
    public string? Gruppe { get; set; }
    public int? Sortierung { get; set; }
    public string? StdRglId { get; set; }
    public string? Bez { get; set; }
    public string? BdeStart { get; set; }
    public string? BdeEnde { get; set; }
    public short? BdeTyp { get; set; }
    public string? MittagVon { get; set; }
    public string? MittagBis { get; set; }
    public string? MittagDauer { get; set; }
    public int? Berechnungsdatum { get; set; }
    public string? Berechnungab { get; set; }
    public bool SplittMidnight { get; set; }
    public bool Locked { get; set; }
    public int? Color { get; set; }
    public string? BitmapId { get; set; }

    public List<ShiftWorkHourDto> WorkHours { get; set; } = [];

    /// <summary>
    /// Field-level + business rule check. Throws
    /// <see cref="ValidationException"/> with one combined message if
    /// anything fails.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(SchichtId)) errors.Add("Shift code is required.");
        // The null test guards Length. A null or blank code is already reported by the line above,
        // so this line only adds a message for overlong codes.
        if (SchichtId is not null && SchichtId.Length > 20) errors.Add("Shift code must not exceed 20 characters.");
        if (Bez is not null && Bez.Length > 100) errors.Add("Description must not exceed 100 characters.");
        // A null value matches neither relational pattern, so an unset valuation date passes. A
        // value of 3 or -1 fails.
        if (Berechnungsdatum is < 0 or > 2) errors.Add("Valuation date must be 0 (Normal), 1 (Early shift) or 2 (Night shift).");

        if (WorkHours.Count == 0)
            errors.Add("Please define work hours first — at least one work-hours row is required.");
        if (WorkHours.Any(w => string.IsNullOrWhiteSpace(w.TagmusterId)))
            errors.Add("Every work-hours row must reference a Day Template.");
        // The grouping key is trimmed but compared case-sensitively: "A" and " A " collide, while
        // "A" and "a" do not. Two blank rows both trim to "", so they also count as duplicates.
        if (WorkHours.GroupBy(w => (w.TagmusterId ?? string.Empty).Trim()).Any(g => g.Count() > 1))
            errors.Add("Each Day Template may appear only once in the work hours.");

        if (errors.Count > 0) throw new ValidationException(string.Join(" ", errors));
    }
}
