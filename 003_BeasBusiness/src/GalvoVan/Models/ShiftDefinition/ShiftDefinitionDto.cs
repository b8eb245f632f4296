using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// Data Transfer Object for a shift model (BEAS_RGLARBZEIT_HEADER) plus its work-hours
/// children (BEAS_RGLARBZEIT).
/// </summary>
public class ShiftDefinitionDto
{
    /// <summary>Shift identifier (SCHICHT_ID).</summary>
    [BeasIdentifier]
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

    /// <summary>Creation timestamp.</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Created by user.</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Last modification timestamp.</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Last modified by user.</summary>
    public string? ModifiedUser { get; set; }

    /// <summary>Work-hours children (BEAS_RGLARBZEIT) — one row per day template used by this shift.</summary>
    public List<ShiftWorkHourDto> WorkHours { get; set; } = new();
}
