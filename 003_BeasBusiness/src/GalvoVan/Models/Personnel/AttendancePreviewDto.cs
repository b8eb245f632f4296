namespace BeasBusiness.Models.Personnel;

/// <summary>
/// The pure time-rule calculation result for a (person, day) built
/// with ORIGINAL minutes — surfaced by the attendance editor so it
/// keeps working while a manual-edit transaction is open.
/// </summary>
public class AttendancePreviewDto
{
    /// <summary>
    /// Nullable flag, so a preview can leave unset apart from an explicit false.
    /// </summary>
    public bool ShiftResolved { get; set; }

    public bool ManualShiftSelection { get; set; }

    public string? RechSchichtId { get; set; }

    public string? RechStdRglId { get; set; }

    public string? RechWageType { get; set; }

    public string? ShiftDescription { get; set; }

    /// <summary>Description of the period rule that applied to the day
    /// (BEAS_STDRGL.DESCRIPTIONID) — null when none applied.</summary>
    public string? PeriodRuleDescription { get; set; }

    /// <summary>Description of the day's wage type — null when none.</summary>
    public string? WageTypeDescription { get; set; }

    public DateTime? VonRechDat { get; set; }

    public DateTime? BisRechDat { get; set; }

    /// <summary>
    /// Duration in decimal minutes, while the window bounds below are whole minutes.
    /// </summary>
    public decimal? RechDauerMin { get; set; }

    public DateTime? BewertungDat { get; set; }

    /// <summary>
    /// Window bounds are nullable ints, so a bound that is not set stays distinct from minute 0.
    /// </summary>
    public int? StartFromMin { get; set; }

    public int? StartToMin { get; set; }

    public int? EndFromMin { get; set; }

    public int? EndToMin { get; set; }

    public int? Break1FromMin { get; set; }

    public int? Break1ToMin { get; set; }

    public int? Break2FromMin { get; set; }

    public int? Break2ToMin { get; set; }

    public int? Break3FromMin { get; set; }

    public int? Break3ToMin { get; set; }

    public int? ToleranceStartMin { get; set; }

    public int? ToleranceEndMin { get; set; }

    public int? LoginBeforeCoreMin { get; set; }

    public int? LoginInCoreMin { get; set; }

    public int? LogoffInCoreMin { get; set; }

    public int? LogoffAfterCoreMin { get; set; }

    public int? LogoffAfterFlexMin { get; set; }

    /// <summary>Planned working time in hours.</summary>
    public decimal? PlanHours { get; set; }

    /// <summary>Underlying attendance (roster) hours.</summary>
    public decimal? AttendanceHours { get; set; }

    /// <summary>
    /// Hours, like PlanHours and AttendanceHours, not minutes as in the calendar-day DTO.
    /// </summary>
    public decimal? DifferenceHours { get; set; }

    /// <summary>
    /// Both band lists start empty rather than null, so callers can enumerate them without a null
    /// check.
    /// </summary>
    public IReadOnlyList<AttendancePreviewTimeAreaDto> TimeAreas { get; set; } = [];

    public IReadOnlyList<AttendancePreviewOvertimeDto> OvertimeTiers { get; set; } = [];
}

/// <summary>One candidate overtime tier band.</summary>
public class AttendancePreviewOvertimeDto
{
    public int Tier { get; set; }

    /// <summary>
    /// The threshold where the tier starts and the hours falling into it; both in hours, not
    /// minutes.
    /// </summary>
    public decimal FromHours { get; set; }

    public decimal Hours { get; set; }
}

/// <summary>One candidate time area band.</summary>
public class AttendancePreviewTimeAreaDto
{
    public int Band { get; set; }

    /// <summary>The effective 0-based minute interval. Null means the band
    /// is outside the resolved entry/exit window.</summary>
    public int? FromMin { get; set; }

    /// <summary>
    /// End of the interval that FromMin opens, on the same 0-based minute scale.
    /// </summary>
    public int? ToMin { get; set; }

    public decimal Hours { get; set; }
}
