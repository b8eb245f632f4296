/*
 * Carries UDF display settings to and from callers. UdfConfigDto mirrors one UdfConfigDB row and
 * adds Code and Name. UdfConfigSummaryDto holds counts for each entity.
 */
namespace BeasBusiness.Models.UdfConfig;

public class UdfConfigDto
{
    public required string Code { get; set; }
    public required string Name { get; set; }
    public required string EntityName { get; set; }
    public required string FieldName { get; set; }
    public string? Label { get; set; }
    public int Visible { get; set; }
    public int VisibleInEditView { get; set; }
    public int Editable { get; set; }
    public string DataType { get; set; } = "text";
}

/// <summary>
/// One instance per EntityName, holding how many fields are configured and how many are visible.
/// </summary>
public class UdfConfigSummaryDto
{
    public required string EntityName { get; set; }
    public int ConfiguredCount { get; set; }
    public int VisibleCount { get; set; }
}
