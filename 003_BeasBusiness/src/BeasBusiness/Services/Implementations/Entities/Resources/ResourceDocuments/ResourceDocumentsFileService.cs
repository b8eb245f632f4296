using System.Text.RegularExpressions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Hosting;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceDocuments;

/// <summary>
/// Stores resource documents as real files. The storage root is
/// `AppData/resource-documents` under the API's ContentRoot.
/// One subfolder per resource keyed by APLATZ; files keep
/// their original name with a short random suffix to avoid collisions.
/// </summary>
public class ResourceDocumentsFileService : IResourceDocumentsFileRepository
{
    /// <summary>Extension allow-list (lower-cased, with the leading dot).</summary>
    private static readonly HashSet<string> AllowedExtensions = new(
        [".pdf", ".png", ".jpg", ".jpeg", ".svg", ".webp", ".gif", ".bmp",
         ".txt", ".csv", ".json", ".xml", ".doc", ".docx", ".xls", ".xlsx",
         ".ppt", ".pptx"],
        StringComparer.OrdinalIgnoreCase);

    private readonly IWebHostEnvironment environment;

    public ResourceDocumentsFileService(IWebHostEnvironment environment)
    {
        this.environment = environment;
    }

    /// <summary>
    /// Locates the storage root. Falls back to walking up from the
    /// ContentRoot in case the storage folder lives in a parent directory.
    /// </summary>
    private string ResolveRoot()
    {
        // Preferred location; returned even when it does not exist yet, so uploads create it on
        // first use.
        var primary = Path.Combine(environment.ContentRootPath, "AppData", "resource-documents");
        if (Directory.Exists(primary)) return primary;

        // Walk up to safeguard against test/dev hosts that report a nested
        // ContentRootPath.
        var current = environment.ContentRootPath;
        while (current is not null)
        {
            var candidate = Path.Combine(current, "AppData", "resource-documents");
            if (Directory.Exists(candidate)) return candidate;

            current = Path.GetDirectoryName(current);
        }

        // No ancestor had the folder, so fall back to the ContentRoot location.
        return primary;
    }

    public async Task<(string UploadedFileName, string UploadedUrl)> UploadAsync(
        string aplatzId, string originalFileName, Stream stream)
    {
        // Strips path separators, dots and invalid characters so the id cannot climb out of the
        // root; an id made only of those yields an empty string and files land directly in the
        // root.
        var safeAplatzId = SanitizeAplatzId(aplatzId);
        var ext = Path.GetExtension(originalFileName);
        // An empty extension is not in the list, so names without an extension are rejected.
        if (!AllowedExtensions.Contains(ext))
            throw new ArgumentException($"File extension '{ext}' is not allowed.");

        var baseName = SanitizeFileNamePart(Path.GetFileNameWithoutExtension(originalFileName));

        var resourceDir = Path.Combine(ResolveRoot(), safeAplatzId);
        Directory.CreateDirectory(resourceDir);

        // Eight hex characters from a new GUID; FileMode.Create would silently overwrite on the
        // rare clash.
        var suffix = Guid.NewGuid().ToString("N")[..8];
        var fileName = string.IsNullOrEmpty(baseName)
            ? $"{suffix}{ext}"
            : $"{baseName}-{suffix}{ext}";

        var destPath = Path.Combine(resourceDir, fileName);
        await using var fileStream = new FileStream(destPath, FileMode.Create, FileAccess.Write);
        await stream.CopyToAsync(fileStream);

        // The URL uses the raw id, while the folder uses the sanitized one; lookups sanitize
        // again, so both resolve to the same folder.
        var url = $"/api/renriza/Resources/{Uri.EscapeDataString(aplatzId)}/documents/{Uri.EscapeDataString(fileName)}";
        return (fileName, url);
    }

    public Task<string?> GetFilePathAsync(string aplatzId, string fileName)
    {
        // Only a bare file name is accepted; any separator or ".." returns null instead of
        // throwing.
        if (string.IsNullOrEmpty(fileName) || fileName.Contains("..") || fileName.Contains('/') || fileName.Contains('\\'))
            return Task.FromResult<string?>(null);

        var safeAplatzId = SanitizeAplatzId(aplatzId);
        var root = ResolveRoot();
        var fullPath = Path.GetFullPath(Path.Combine(root, safeAplatzId, fileName));
        var rootFull = Path.GetFullPath(root);
        // Second guard after normalization: the resolved path must stay under the root.
        if (!fullPath.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
            return Task.FromResult<string?>(null);

        return Task.FromResult<string?>(File.Exists(fullPath) ? fullPath : null);
    }

    public async Task DeleteAsync(string aplatzId, string fileName)
    {
        // Reuses the guarded lookup, so a missing or rejected name is a silent no-op.
        var path = await GetFilePathAsync(aplatzId, fileName);
        if (path is not null)
            File.Delete(path);
    }

    private static string SanitizeAplatzId(string aplatzId)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string(aplatzId.Where(c => !invalid.Contains(c) && c != '/' && c != '\\' && c != '.').ToArray());
    }

    private static string SanitizeFileNamePart(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // A run of dots becomes one, as the lookup refuses any name that contains "..".
        return Regex.Replace(new string(name.Where(c => !invalid.Contains(c)).ToArray()), @"\.{2,}", ".");
    }
}
