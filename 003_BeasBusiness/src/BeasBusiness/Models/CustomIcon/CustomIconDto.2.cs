namespace BeasBusiness.Models.CustomIcon;

/// <summary>
/// Metadata for a company-uploaded custom image icon.
/// </summary>
public class CustomIconDto
{
    /// <summary>Server-side filename.</summary>
    public string FileName { get; set; } = "";

    /// <summary>Original client-supplied filename.</summary>
    public string OriginalName { get; set; } = "";

    /// <summary>URL the frontend uses to render the icon.</summary>
    public string Url { get; set; } = "";

    /// <summary>
    /// File size in bytes and upload time, for listing icons.
    /// </summary>
    public long SizeBytes { get; set; }
    public DateTime UploadedAt { get; set; }
}
