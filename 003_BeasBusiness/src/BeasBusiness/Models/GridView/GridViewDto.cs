namespace BeasBusiness.Models.GridView;

/// <summary>
/// Read shape of a grid view; StateJson is never null here, even when the stored value is.
/// </summary>
public class GridViewDto
{
  public required string Id { get; set; }

  public required string TableId { get; set; }

  public required string Name { get; set; }

  public required string OwnerCode { get; set; }

  public required string Visibility { get; set; }

  /// <summary>
  /// Empty string, not null, when no state was stored.
  /// </summary>
  public string StateJson { get; set; } = "";

  /// <summary>
  /// True when the current session is allowed to modify the record: the creator for
  /// private and user-level shared views, an admin for everything.
  /// </summary>
  public bool CanEdit { get; set; }

  public DateTime? ModifiedTimestamp { get; set; }
}
