namespace BeasBusiness.Models.UdfConfig
{
  /// <summary>
  /// UDF configuration for a single field (input and output).
  /// FieldName is the full SAP UDF name (e.g. "U_beas_state", not "U_beas_state_int").
  /// </summary>
  public class UdfConfigDto
  {
    /// <summary>Composite ID: {EntityName}_{FieldName}</summary>
    public required string Code { get; set; }
    /// <summary>Human-readable name: "{EntityName} - {FieldName}"</summary>
    public required string Name { get; set; }
    /// <summary>
    /// Code and Name are derived from these two values, so changing either changes the identifier.
    /// </summary>
    public required string EntityName { get; set; }
    public required string FieldName { get; set; }
    public string? Label { get; set; }
    public int Visible { get; set; }
    public int VisibleInEditView { get; set; }
    public int Editable { get; set; }
    public string DataType { get; set; } = "text";
  }

  /// <summary>
  /// Per-entity counts of configured and visible fields.
  /// </summary>
  public class UdfConfigSummaryDto
  {
    public required string EntityName { get; set; }
    public int ConfiguredCount { get; set; }
    public int VisibleCount { get; set; }
  }
}
