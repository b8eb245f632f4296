namespace BeasBusiness.Models.TimeReceipt
{
  /// <summary>
  /// Times are strings, so format is checked by the consumer, not by this type.
  /// </summary>
  public class TimeCalculationRequestDto
  {
    public string? PersonnelId { get; set; }
    public string? ResourceId { get; set; }
    public int? SystemNumber { get; set; }
    public required DateOnly FromDate { get; set; }
    public required string FromTime { get; set; }
    public required DateOnly ToDate { get; set; }
    public required string ToTime { get; set; }
  }

  public class TimeCalculationResultDto
  {
    /// <summary>
    /// Computed duration after break deductions, as shown in LogInfoHtml.
    /// </summary>
    public decimal Duration { get; set; }

    /// <summary>
    /// HTML debug trace from the SAP time calculation procedure.
    /// Contains detailed information about break deductions, spanned hours,
    /// and how the duration was computed. Null when no debug info available.
    /// </summary>
    public string? LogInfoHtml { get; set; }
  }
}
