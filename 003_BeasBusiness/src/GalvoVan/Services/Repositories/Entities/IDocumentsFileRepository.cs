namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Physical-file capability for the documents repository — resolves the
/// storage <c>product=</c> value (the company folder on Azure, whose attachment
/// paths no longer work) and owns the matching save / resolve / delete
/// convention.
/// </summary>
public interface IDocumentsFileRepository
{
    /// <summary>
    /// Saves <paramref name="stream"/> (<paramref name="originalFileName"/>, filtered
    /// through <c>DocumentsFiles</c>) under the company's storage product and returns
    /// the stored file name and the URL it is served under.
    /// </summary>
    Task<(string FileName, string Url)> UploadAsync(string type, string identifier, string originalFileName, Stream stream);

    /// <summary>
    /// Host path of <paramref name="fileName"/> inside the scope's folder, under the
    /// company's storage product — company-first, then beas (the legacy
    /// <c>A_Attachments.Path</c> join) and bare.
    /// </summary>
    Task<string> GetFilePathAsync(string type, string identifier, string fileName);

    /// <summary>
    /// Best-effort removal of the physical file (a missing file is not an error —
    /// the record row is already gone). Company product behind the company-scope
    /// guard, beas default otherwise.
    /// </summary>
    Task DeleteAsync(string type, string identifier, string fileName);

    /// <summary>
    /// Parses a <see cref="DocumentsFilesPath.DocumentsFilesMarker"/> cross-reference
    /// back into scope + file name (both still <see cref="Uri.EscapeDataString"/>
    /// encoded) — <c>false</c> for an external link.
    /// </summary>
    bool TryParseOwnedUrl(string crossReference, out string type, out string identifier, out string fileName);
}
