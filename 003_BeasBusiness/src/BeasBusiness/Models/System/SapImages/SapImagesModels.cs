namespace BeasBusiness.Models.System.SapImages;

/// <summary>
/// Bound from configuration. RootPath is left null until it is bound.
/// </summary>
public class SapImagesOptions
{
    /// <summary>
    /// Absolute path of the SMB-mounted SBOBilder share 
    /// (e.g. C:\Files\SBOBilder).
    /// </summary>
    public string RootPath { get; set; } = null!;
}

/// <summary>Result of saving an item picture to the SBOBilder share.</summary>
public record SapImageUploadResult(string FileName, string Url, bool Conflict);
