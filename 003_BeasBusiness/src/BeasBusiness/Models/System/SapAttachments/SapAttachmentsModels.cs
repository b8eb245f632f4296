namespace BeasBusiness.Models.System.SapAttachments;

/// <summary>
/// Bound from configuration in the same way as SapImagesOptions.
/// </summary>
public class SapAttachmentsOptions
{
    /// <summary>
    /// Absolute path of the SMB-mounted SBODokumente share
    /// (e.g. C:\Files\SBODokumente).
    /// </summary>
    public string RootPath { get; set; } = null!;
}

/// <summary>Result of saving an uploaded attachment to the SBODokumente share.</summary>
public record SapAttachmentUploadResult(string FileName, string AbsolutePath, string Url);
