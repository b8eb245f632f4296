using System.Text.RegularExpressions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Hosting;

namespace BeasBusiness.Services.Implementations.Entities.Documents;

/// <summary>
/// File storage for the Document Maintenance master data: an uploaded user
/// document is a plain file on disk, not a database entity. Files go into a
/// deterministic <c>{type}/{identifier}/{name}</c> folder under
/// <c>AppData/documents</c> at content-root level.
/// </summary>
public class DocumentsFileService : IDocumentsFileRepository
{
    /// <summary>Prefix of the API URL an owned upload is persisted under in
    /// <c>DOCUMENTEN.CROSS_REFERENCE</c> - it identifies document-backed rows
    /// and recovers the scope/file name for serving and deletion.</summary>
    private const string UrlPrefix = "/api/renriza/Documents/";

    private readonly IWebHostEnvironment environment;

    public DocumentsFileService(IWebHostEnvironment environment)
    {
        this.environment = environment;
    }

    /// <summary>The <c>AppData/documents</c> root. Anchored at content root
    /// and, when that folder does not exist, walked up to the nearest parent
    /// folder that already holds an <c>AppData/documents</c>.</summary>
    private string ResolveRoot()
    {
        string anchored = Path.Combine(environment.ContentRootPath, "AppData", "documents");
        if (Directory.Exists(anchored))
            return anchored;
        // Walks upward from the content root toward the filesystem root; the first existing
        // AppData/documents found wins, so a parent folder can hold the store during local runs.
        for (var dir = environment.ContentRootPath; dir is not null; dir = Path.GetDirectoryName(dir))
        {
            string candidate = Path.Combine(dir, "AppData", "documents");
            if (Directory.Exists(candidate))
                return candidate;
        }
        // When no candidate exists anywhere, falls back to the content-root path; UploadAsync then
        // creates it through Directory.CreateDirectory.
        return anchored;
    }

    public async Task<(string FileName, string Url)> UploadAsync(
        string type,
        string identifier,
        string originalFileName,
        Stream stream)
    {
        // Type and identifier become folder names with dots and slashes stripped, so a key such as
        // "a/../b" lands in one folder "ab" and cannot climb out of the root.
        string typeDir = SanitizeKeyPart(type);
        string identifierDir = SanitizeKeyPart(identifier);
        string extension = Path.GetExtension(originalFileName);
        // Only the base name is sanitized; the extension is kept as given, so a name without one
        // yields a file with no extension.
        string original = SanitizeFileNamePart(Path.GetFileNameWithoutExtension(originalFileName));

        string dir = Path.Combine(ResolveRoot(), typeDir, identifierDir);
        Directory.CreateDirectory(dir);

        // Unique, traceable name - the original name keeps it recognizable,
        // the short id avoids collisions within the scope folder.
        string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
        // An original name that sanitizes to empty produces a bare id, for example "3f9a1c2b.pdf";
        // otherwise "report-3f9a1c2b.pdf".
        string fileName = string.IsNullOrEmpty(original)
            ? suffix + extension
            : original + "-" + suffix + extension;

        string physicalPath = Path.Combine(dir, fileName);
        // FileMode.Create overwrites on the rare collision of the eight-character id.
        await using var output = new FileStream(physicalPath, FileMode.Create, FileAccess.Write);
        await stream.CopyToAsync(output);

        // The URL carries the raw, escaped type and identifier, not the sanitized folder names;
        // readers sanitize again, so both sides must keep using SanitizeKeyPart.
        string url = UrlPrefix +
            Uri.EscapeDataString(type) + "/" +
            Uri.EscapeDataString(identifier) + "/file/" +
            Uri.EscapeDataString(fileName);
        return (fileName, url);
    }

    public Task<string?> GetFilePathAsync(string type, string identifier, string fileName)
    {
        // Reject anything that could climb out of the stored scope folder.
        if (string.IsNullOrEmpty(fileName) ||
            fileName.Contains("..") ||
            fileName.Contains('/') ||
            fileName.Contains('\\'))
        {
            return Task.FromResult<string?>(null);
        }

        string root = ResolveRoot();
        string physicalPath = Path.GetFullPath(Path.Combine(
            Path.Combine(root, SanitizeKeyPart(type), SanitizeKeyPart(identifier)),
            fileName));
        string rootFull = Path.GetFullPath(root);
        // Second guard after normalization: the resolved path must still start with the root,
        // compared case-insensitively.
        if (!physicalPath.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
            return Task.FromResult<string?>(null);
        // A missing file yields null, the same result as a rejected name.
        return Task.FromResult(File.Exists(physicalPath) ? physicalPath : null);
    }

    public async Task DeleteAsync(string type, string identifier, string fileName)
    {
        string? filePath = await GetFilePathAsync(type, identifier, fileName);
        // Deleting an already-missing file is a silent no-op.
        if (filePath is not null)
            File.Delete(filePath);
    }

    public bool TryParseOwnedUrl(
        string? crossReference,
        out string type,
        out string identifier,
        out string fileName)
    {
        type = string.Empty;
        identifier = string.Empty;
        fileName = string.Empty;

        if (string.IsNullOrWhiteSpace(crossReference))
            return false;

        string value = crossReference.Trim();
        if (!value.StartsWith(UrlPrefix, StringComparison.OrdinalIgnoreCase))
            return false;

        // Expects exactly "{type}/{identifier}/file/{name}" after the prefix; a query string or an
        // extra slash makes the count differ and the URL is not treated as owned.
        string[] segments = value.Substring(UrlPrefix.Length).Split('/');
        if (segments.Length != 4 || !segments[2].Equals("file", StringComparison.OrdinalIgnoreCase))
            return false;

        type = Uri.UnescapeDataString(segments[0]);
        identifier = Uri.UnescapeDataString(segments[1]);
        fileName = Uri.UnescapeDataString(segments[3]);
        // Any empty part after unescaping means the reference is not owned.
        return type.Length > 0 && identifier.Length > 0 && fileName.Length > 0;
    }

    private static string SanitizeKeyPart(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string(value.Trim()
            .Where(c => !invalid.Contains(c) && c != '/' && c != '\\' && c != '.')
            .ToArray());
    }

    private static string SanitizeFileNamePart(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // A run of dots becomes one, as the lookup refuses any name that contains "..".
        return Regex.Replace(new string(name.Where(c => !invalid.Contains(c)).ToArray()), @"\.{2,}", ".");
    }
}
