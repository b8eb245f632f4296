namespace BeasBusiness.Models.Language;

/// <summary>
/// A language as the Languages lookup shows it, keyed by SprId.
/// </summary>
public class LanguageLookupDto
{
    public string SprId { get; set; } = "";
    public string? Description { get; set; }
}
