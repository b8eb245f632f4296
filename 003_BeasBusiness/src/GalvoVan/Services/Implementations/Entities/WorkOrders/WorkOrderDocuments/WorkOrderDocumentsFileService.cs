/*
 * Keeps uploaded work order documents on disk, one folder per docEntry, under an
 * AppData/workorder-documents root that is resolved again on each call. UploadAsync checks the
 * extension, builds a unique name, writes the stream and returns that name with its API URL.
 * GetFilePathAsync maps a docEntry and name back to an existing file and refuses names that could
 * leave the folder. DeleteAsync removes only what that lookup returns. The only state held is the
 * injected host environment.
 */
using System.Text.RegularExpressions;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderDocuments;

public class WorkOrderDocumentsFileService : IWorkOrderDocumentsFileRepository
{
    public WorkOrderDocumentsFileService(Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment)
    {
        this.environment = environment;
    }

    /// <summary>
    /// Matched ignoring case, so ".PDF" passes; a name with no extension gives "" and is refused.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".svg", ".webp", ".gif", ".bmp", ".txt", ".csv", ".json", ".xml",
        ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx",
    };

    private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment;

    private string ResolveRoot()
    {
        string path = Path.Combine(environment.ContentRootPath, "AppData", "workorder-documents");
        if (Directory.Exists(path))
        {
            return path;
        }

        // Walks from the content root up through its parents, e.g. /srv/app/bin, /srv/app, /srv,
        // /, until GetDirectoryName returns null. If no directory matches, the first path is
        // returned, and UploadAsync then creates it.
        string? directory = environment.ContentRootPath;
        while (directory is not null)
        {
            string candidate = Path.Combine(directory, "AppData", "workorder-documents");
            if (Directory.Exists(candidate))
            {
                return candidate;
            }

            directory = Path.GetDirectoryName(directory);
        }

        return path;
    }

    public async Task<(string SavedFileName, string DocumentUrl)> UploadAsync(string docEntry, string originalFileName, Stream stream)
    {
        // Drops invalid characters, slashes and dots, so "12/../3" becomes the folder "123".
        string key = SanitizeId(docEntry);
        string extension = Path.GetExtension(originalFileName);
        if (!AllowedExtensions.Contains(extension))
        {
            throw new ArgumentException($"File extension '{extension}' is not allowed.");
        }

        // Build a safe filename: keep the original name (sanitised) and append a
        // short random suffix so two uploads of the same file never collide.
        string baseName = SanitizeFileNamePart(Path.GetFileNameWithoutExtension(originalFileName));
        string suffix = Guid.NewGuid().ToString("N")[..8];
        // E.g. "Report..final.PDF" gives "Report.final-1a2b3c4d.PDF"; ".pdf" has an empty base and
        // gives "1a2b3c4d.pdf".
        string fileName = string.IsNullOrEmpty(baseName) ? $"{suffix}{extension}" : $"{baseName}-{suffix}{extension}";

        string root = ResolveRoot();
        string folder = Path.Combine(root, key);
        Directory.CreateDirectory(folder);

        string fullPath = Path.Combine(folder, fileName);
        await using FileStream fileStream = new(fullPath, FileMode.Create, FileAccess.Write);
        await stream.CopyToAsync(fileStream);

        // The URL carries the raw docEntry, and GetFilePathAsync sanitizes it again, so the same
        // id leads back to the same folder.
        string documentUrl = $"/api/renriza/WorkOrders/{Uri.EscapeDataString(docEntry)}/documents/{Uri.EscapeDataString(fileName)}";
        return (fileName, documentUrl);
    }

    public Task<string?> GetFilePathAsync(string docEntry, string fileName)
    {
        if (string.IsNullOrEmpty(fileName) || fileName.Contains("..") || fileName.Contains('/') || fileName.Contains('\\'))
        {
            return Task.FromResult<string?>(null);
        }

        string root = ResolveRoot();
        string key = SanitizeId(docEntry);
        string fullPath = Path.GetFullPath(Path.Combine(Path.Combine(root, key), fileName));
        string fullRoot = Path.GetFullPath(root);

        // This is a second guard after GetFullPath normalizes the path: the result must start with
        // the root, compared as text ignoring case.
        if (!fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult<string?>(null);
        }

        // Returns null both for a refused name and for a missing file, and DeleteAsync treats the
        // two alike as nothing to delete.
        return Task.FromResult(File.Exists(fullPath) ? fullPath : null);
    }

    public async Task DeleteAsync(string docEntry, string fileName)
    {
        string? path = await GetFilePathAsync(docEntry, fileName);
        if (path is not null)
        {
            File.Delete(path);
        }
    }

    private static string SanitizeId(string docEntry)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        return new string(docEntry.Where(c => !invalid.Contains(c) && c is not '/' and not '\\' and not '.').ToArray());
    }

    private static string SanitizeFileNamePart(string name)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        // A run of dots becomes one, as the lookup refuses any name that contains "..".
        return Regex.Replace(new string(name.Where(c => !invalid.Contains(c)).ToArray()), @"\.{2,}", ".");
    }
}
