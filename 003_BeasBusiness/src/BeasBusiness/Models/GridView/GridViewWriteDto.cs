namespace BeasBusiness.Models.GridView;

/// <summary>
/// Payload for create / update. Fields are nullable so a PUT without TableId or StateJson
/// performs a rename-only update; TableId is immutable after creation.
/// </summary>
public class GridViewWriteDto
{
  /// <summary>
  /// Null leaves the stored value unchanged on update.
  /// </summary>
  public string? TableId { get; set; }

  public string? Name { get; set; }

  /// <summary>
  /// On create: "private" (default), "shared", or a user code (directed to that user).
  /// Updates don't read it.
  /// </summary>
  public string? Visibility { get; set; }

  /// <summary>
  /// Null on update keeps the stored layout, so a name-only PUT does not clear it.
  /// </summary>
  public string? StateJson { get; set; }
}
