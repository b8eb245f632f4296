using System;

namespace BeasBusiness.Models.TimeReceipt;

/// <summary>
/// Field snapshot the desktop's calculateTime.asp runs behind a time booking.
/// </summary>
public class TimeCalculationRequestDto
{
    /// <summary>
    /// Personnel and resource are both optional, so a calculation may run with either one, both or
    /// neither.
    /// </summary>
    public string? PersonnelId { get; set; }

    public string? ResourceId { get; set; }

    public int? SystemNumber { get; set; }

    public required DateOnly FromDate { get; set; }

    /// <summary>
    /// The times are kept as strings rather than TimeOnly, so the consumer decides how to parse
    /// them.
    /// </summary>
    public required string FromTime { get; set; }

    public required DateOnly ToDate { get; set; }

    public required string ToTime { get; set; }
}
