namespace BeasBusiness.Models.Tool.ToolCostChange;

/// <summary>
/// Transfer shape for one cost-change entry; the tool code comes from the owning tool, so it is not
/// repeated here.
/// </summary>
public class ToolCostChangeDto
{
  /// <summary>
  /// Trimmed and compared ignoring case during validation, so "Repair" and "repair " count as
  /// duplicates.
  /// </summary>
  public required string Message { get; set; } // MITTEILUNG - max 60 chars.
  public decimal? Amount { get; set; } // BETRAG.
  public string? Originator { get; set; } // VERURSACHER - max 50 chars.
  public DateTime? CreatedTimestamp { get; set; } // ERFTSTAMP.
  public string? CreatedUser { get; set; } // ERFUSER.
}
