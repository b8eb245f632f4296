namespace BeasBusiness.Models.CalculationScript;

/// <summary>
/// A service-layer record of a precalculation script (the table <c>BEAS_PK_SCRIPT</c>).
/// </summary>
public class CalculationScriptDto
{
    /// <summary>
    /// Only the ID and description reach the service layer.
    /// </summary>
    public int ScriptId { get; set; }
    public string? Description { get; set; }
}
