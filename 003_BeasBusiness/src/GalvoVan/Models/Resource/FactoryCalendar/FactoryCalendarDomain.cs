/*
 * Holds the input for a new factory calendar entry and checks it before use. Validate runs every
 * field check on one FieldErrors chain and calls ThrowIfAny last. The length and percentage limits
 * are public constants, so the checks and any caller can read the same bounds.
 */
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Models.Resource.FactoryCalendar;

/// <summary>
/// Domain-Modell fuer einen neuen Fabrikkalender inkl. Validierung.
/// </summary>
internal class FactoryCalendarDomain
{
    public const int DayPatternIdMaxLength = 20;
    public const int InfoMaxLength = 50;
    public const int MaxPercent = 100;

    public required string DayPatternId { get; set; }
    public decimal? WorkingDay { get; set; }
    public int? CapacityPercent { get; set; }
    public int? CapacityPercent2 { get; set; }
    public int? CapacityPercent3 { get; set; }
    public int? CapacityPercent4 { get; set; }
    public int? CapacityPercent5 { get; set; }
    public int? CapacityPercent6 { get; set; }
    public required string Info { get; set; }

    /// <summary>
    /// Prueft alle Pflicht- und Wertefelder.
    /// </summary>
    public void Validate()
    {
        // DayPatternId is checked for presence before its length. WorkingDay and all six capacity
        // percentages share the range 0 to MaxPercent. Info gets only a length check and no
        // Required check.
        new FieldErrors()
            .Required(nameof(DayPatternId), DayPatternId)
            .MaxLength(nameof(DayPatternId), DayPatternId, DayPatternIdMaxLength)
            .Range(nameof(WorkingDay), WorkingDay, 0, MaxPercent)
            .Range(nameof(CapacityPercent), CapacityPercent, 0, MaxPercent)
            .Range(nameof(CapacityPercent2), CapacityPercent2, 0, MaxPercent)
            .Range(nameof(CapacityPercent3), CapacityPercent3, 0, MaxPercent)
            .Range(nameof(CapacityPercent4), CapacityPercent4, 0, MaxPercent)
            .Range(nameof(CapacityPercent5), CapacityPercent5, 0, MaxPercent)
            .Range(nameof(CapacityPercent6), CapacityPercent6, 0, MaxPercent)
            .MaxLength(nameof(Info), Info, InfoMaxLength)
            .ThrowIfAny();
    }
}
