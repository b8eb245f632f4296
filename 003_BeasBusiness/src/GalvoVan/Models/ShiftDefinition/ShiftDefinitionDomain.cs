using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// Platform-independent domain representation of a shift-model header row (BEAS_RGLARBZEIT_HEADER)
/// combined with its work-hours children (BEAS_RGLARBZEIT).
/// </summary>
class ShiftDefinitionDomain
{
    /// <summary>Shift identifier (SCHICHT_ID), max. 20 characters.</summary>
    public required string SchichtId { get; set; }

    /// <summary>Free-text grouping label (GRUPPE).</summary>
    public string? Gruppe { get; set; }

    /// <summary>Display order (SORTIERUNG).</summary>
    public int? Sortierung { get; set; }

    /// <summary>Standard-model ID (STDRGL_ID).</summary>
    public string? StdRglId { get; set; }

    /// <summary>Description (BEZ).</summary>
    public string? Bez { get; set; }

    /// <summary>Shift work start — time part only; NULL = no fixed shift start.</summary>
    public string? BdeStart { get; set; }

    /// <summary>Shift work end — time part only; NULL = no fixed shift end.</summary>
    public string? BdeEnde { get; set; }

    /// <summary>Booking type (BDE_TYP).</summary>
    public short? BdeTyp { get; set; }

    /// <summary>Optional shift-break start — time part only.</summary>
    public string? MittagVon { get; set; }

    /// <summary>Optional shift-break end — time part only.</summary>
    public string? MittagBis { get; set; }

    /// <summary>Optional shift-break duration — time part only.</summary>
    public string? MittagDauer { get; set; }

    /// <summary>Valuation date (BERECHNUNGSDATUM): 0 normal, 1 early shift, 2 night shift.</summary>
    public int? Berechnungsdatum { get; set; }

    /// <summary>Night-shift start used as the valuation basis — time part only (BERECHNUNGAB).</summary>
    public string? Berechnungab { get; set; }

    /// <summary>Splits bookings at midnight (SplittMidnight).</summary>
    public bool SplittMidnight { get; set; }

    /// <summary>Locked flag (Locked).</summary>
    public bool Locked { get; set; }

    /// <summary>Display colour (Color).</summary>
    public int? Color { get; set; }

    /// <summary>Shift icon (BITMAP_ID).</summary>
    public string? BitmapId { get; set; }

    /// <summary>Work-hours children (BEAS_RGLARBZEIT) — one row per day template used by this shift.</summary>
    public List<ShiftWorkHourDto> WorkHours { get; set; } = new();

    /// <summary>"HH:mm" pattern (00:00–23:59) for the string times.</summary>
    private static readonly Regex WorkHourTimePattern = new(@"^([01]\d|2[0-3]):[0-5]\d$");

    /// <summary>
    /// Validates the domain object; throws ValidationException for invalid values.
    /// </summary>
    public void Validate()
    {
        var invalid = new List<string>();

        // Every check runs and all messages are joined into one exception, so the caller sees
        // every problem at once instead of only the first.
        if (string.IsNullOrWhiteSpace(SchichtId))
            invalid.Add("Shift code is required.");

        // A null SchichtId is already reported as missing above, so the length check skips it.
        if (SchichtId is not null && SchichtId.Length > 20)
            invalid.Add("Shift code must not exceed 20 characters.");

        // This check is not guarded against null or blank IDs, so one missing ID can add a second
        // message.
        if (!BeasIdentifier.IsValid(SchichtId))
            invalid.Add(BeasIdentifier.ErrorMessageFor("Shift code") + ".");

        if (Bez is not null && Bez.Length > 100)
            invalid.Add("Description must not exceed 100 characters.");

        // A null value passes. Only values outside 0–2 are rejected.
        if (Berechnungsdatum is not null && (Berechnungsdatum < 0 || Berechnungsdatum > 2))
            invalid.Add("Valuation date must be 0 (Normal), 1 (Early shift) or 2 (Night shift).");

        // An empty WorkHours list fails, but the per-row checks below still run and add nothing
        // for it.
        if (WorkHours.Count == 0)
            invalid.Add("Please define work hours first — at least one work-hours row is required.");

        // Whitespace-only IDs are caught here, so the duplicate check below only groups rows that
        // reach it with a real ID.
        if (WorkHours.Any(w => string.IsNullOrWhiteSpace(w.TagmusterId)))
            invalid.Add("Every work-hours row must reference a Day Template.");

        // IDs are trimmed before grouping, so "A" and " A " count as the same day template. Case
        // still differs: "a" and "A" stay in separate groups.
        if (WorkHours.GroupBy(w => (w.TagmusterId ?? string.Empty).Trim())
                     .Any(g => g.Count() > 1))
            invalid.Add("Each Day Template may appear only once in the work hours.");

        // String times must be hh:mm when present (empty string = not set).
        if (WorkHours.SelectMany(row => new[]
            {
                row.AnfVon, row.AnfBis, row.Pause1Von, row.Pause1Bis, row.Pause2Von, row.Pause2Bis,
                row.Pause3Von, row.Pause3Bis, row.EndeVon, row.EndeBis, row.TagStd, row.TagStd2, row.TagStd3
            })
            .Any(time => !string.IsNullOrWhiteSpace(time) && !WorkHourTimePattern.IsMatch(time!)))
            invalid.Add("Work-hours times must be hh:mm.");

        // The messages are joined with a space, so each one ends with its own full stop.
        if (invalid.Count > 0)
            throw new ValidationException(string.Join(" ", invalid));
    }
}
