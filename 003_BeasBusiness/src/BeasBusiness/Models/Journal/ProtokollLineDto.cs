namespace BeasBusiness.Models.Journal;

/// <summary>
/// One parsed line of a journal log.
/// </summary>
public class ProtokollLineDto
{
    /// <summary>
    /// The integer from the first tab column; lines where it does not parse are never produced.
    /// </summary>
    public int Level { get; set; }

    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// The remaining tab-separated columns after level and type, trimmed.
    /// </summary>
    public string[] Fields { get; set; } = Array.Empty<string>();
}
