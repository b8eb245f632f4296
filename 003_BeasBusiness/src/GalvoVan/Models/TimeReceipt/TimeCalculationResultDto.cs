namespace BeasBusiness.Models.TimeReceipt;

/// <summary>
/// The desktop's calculateTime.asp verdict — the booking duration and the
/// team-level issues (overlaps or a gap/overage) behind the W/A dialog.
/// </summary>
public class TimeCalculationResultDto
{
    /// <summary>
    /// Not nullable, so a result always carries a duration, zero when nothing was computed.
    /// </summary>
    public decimal Duration { get; set; }

    /// <summary>
    /// The calculateTime.asp Array_Html worth surfacing — one line per team
    /// issue (overlap or gap/overage), already translated; null when clean.
    /// </summary>
    public string? LogInfoHtml { get; set; }
}
