using System.Text.RegularExpressions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Shared;
using Microsoft.AspNetCore.Hosting;

namespace BeasBusiness.Services.Implementations.Entities.Documents;

/// <summary>
/// File-store backed document file service. Uploads live under
/// <c>{type}/{identifier}/</c> below the documents store root.
/// </summary>
public class DocumentsFileService : IDocumentsFileRepository
{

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

    public async Task DeleteAsync(string type, string identifier, string fileName)
    {
        string? filePath = await GetFilePathAsync(type, identifier, fileName);
        // Deleting an already-missing file is a silent no-op.
        if (filePath is not null)
            File.Delete(filePath);
    }
    private const string UrlPrefix = "/api/renriza/Documents/";

    private readonly IWebHostEnvironment environment;

    public DocumentsFileService(IWebHostEnvironment environment)
    {
        this.environment = environment;
    }

    /// <summary>
    /// Resolves the upload store root from the environment.
    /// </summary>
    private string ResolveRoot() => ServerLayout.LegacyStoreDirectory(this.environment.ContentRootPath, "documents");

    /// <summary>
    /// Resolves the absolute file path for an uploaded document, rejecting any
    /// path traversal escaping the store root. Returns null when the file name
    /// is invalid or the file does not exist.
    /// </summary>
    public Task<string?> GetFilePathAsync(string type, string identifier, string fileName)
    {
        // Reject path traversal / separators outright before touching the disk.
        if (string.IsNullOrEmpty(fileName) ||
            fileName.Contains("..") ||
            fileName.Contains('/') ||
            fileName.Contains('\\'))
        {
            // Any separator or ".." means the name could leave its folder, so it resolves to "not
            // found" rather than throwing.
            return Task.FromResult<string?>(null);
        }

        var root = this.ResolveRoot();
        // Type and identifier are stripped of dots and separators, so they always form exactly one
        // folder level each.
        string candidate = Path.GetFullPath(Path.Combine(
            root,
            SanitizeKeyPart(type),
            SanitizeKeyPart(identifier),
            fileName));

        // Defence in depth: the resolved path must live under the store root.
        string rootFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root)) + Path.DirectorySeparatorChar;
        // Ignoring case keeps the prefix check working on case-insensitive file systems; the
        // trailing separator stops "documents2" matching "documents".
        if (!candidate.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult<string?>(null);
        }

        return Task.FromResult(File.Exists(candidate) ? candidate : null);
    }

    /// <summary>
    /// Recognises an owned upload URL <c>/api/renriza/Documents/{type}/{identifier}/file/{name}</c>.
    /// </summary>
    public bool TryParseOwnedUrl(string? crossReference, out string type, out string identifier, out string fileName)
    {
        type = string.Empty;
        identifier = string.Empty;
        fileName = string.Empty;

        if (string.IsNullOrWhiteSpace(crossReference))
        {
            return false;
        }

        var trimmed = crossReference!.Trim();
        if (!trimmed.StartsWith(UrlPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Exactly four segments are required: "{type}/{identifier}/file/{name}"; extra nesting or
        // a query-free short form is not recognised.
        var tail = trimmed.Substring(UrlPrefix.Length).Split('/');
        if (tail.Length != 4 || !tail[2].Equals("file", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Segments are unescaped after splitting, so an encoded "%2F" yields a slash inside the
        // name, which GetFilePathAsync then rejects.
        type = Uri.UnescapeDataString(tail[0]);
        identifier = Uri.UnescapeDataString(tail[1]);
        fileName = Uri.UnescapeDataString(tail[3]);
        return type.Length > 0 && identifier.Length > 0 && fileName.Length > 0;
    }

    private static string SanitizeKeyPart(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var trimmed = value.Trim();
        // Empty input yields an empty segment, which Path.Combine skips, moving the file one level
        // up.
        return new string(trimmed.Where(ch => !invalid.Contains(ch) && ch != '/' && ch != '\\' && ch != '.').ToArray());
    }

    private static string SanitizeFileNamePart(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // A run of dots becomes one, as the lookup refuses any name that contains "..".
        return Regex.Replace(new string(name.Where(c => !invalid.Contains(c)).ToArray()), @"\.{2,}", ".");
    }
}
