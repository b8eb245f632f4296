/*
 * Stores documents for single work order positions on disk, in one folder per docEntry and
 * lineNumber pair, under an AppData/work-order-position-documents root. UploadAsync validates the
 * extension, writes the stream under a suffixed name and returns that name with an API URL.
 * GetFilePathAsync finds a stored file only if its name is plain and its path stays under the
 * root, and DeleteAsync removes what that lookup finds. The only state held is the injected host
 * environment.
 */
using System.Text.RegularExpressions;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderPositionDocuments;

public class WorkOrderPositionDocumentsFileService : IWorkOrderPositionDocumentsFileRepository
{
    public WorkOrderPositionDocumentsFileService(Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment)
    {
        this.environment = environment;
    }

    /// <summary>
    /// Compared ignoring case, so ".Docx" passes; Path.GetExtension keeps the leading dot, and a
    /// name with no extension yields "", which fails.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf",
        ".png",
        ".jpg",
        ".jpeg",
        ".svg",
        ".webp",
        ".gif",
        ".bmp",
        ".txt",
        ".csv",
        ".json",
        ".xml",
        ".doc",
        ".docx",
        ".xls",
        ".xlsx",
        ".ppt",
        ".pptx",
    };

    private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment;

    private static string KeyFolder(int docEntry, int lineNumber)
    {
        return $"{docEntry}-{lineNumber}";
    }

    private string ResolveRoot()
    {
        // Uses this folder under the content root if it exists, otherwise the nearest ancestor
        // that holds it, otherwise this path, which UploadAsync then creates.
        string path = Path.Combine(environment.ContentRootPath, "AppData", "work-order-position-documents");
        if (Directory.Exists(path))
        {
            return path;
        }

        string? directory = environment.ContentRootPath;
        while (directory is not null)
        {
            string candidate = Path.Combine(directory, "AppData", "work-order-position-documents");
            if (Directory.Exists(candidate))
            {
                return candidate;
            }

            directory = Path.GetDirectoryName(directory);
        }

        return path;
    }

    public async Task<(string SavedFileName, string DocumentUrl)> UploadAsync(int docEntry, int lineNumber, string originalFileName, Stream stream)
    {
        string extension = Path.GetExtension(originalFileName);
        if (!AllowedExtensions.Contains(extension))
        {
            throw new ArgumentException($"File extension '{extension}' is not allowed.");
        }

        // Build a safe filename: keep the original name (sanitised) and append a
        // short random suffix so two uploads of the same file never collide.
        string baseName = SanitizeFileNamePart(Path.GetFileNameWithoutExtension(originalFileName));
        // The suffix is the first 8 of the 32 hex digits of a GUID; FileMode.Create below would
        // overwrite a file with the same name.
        string suffix = Guid.NewGuid().ToString("N")[..8];
        string fileName = string.IsNullOrEmpty(baseName) ? $"{suffix}{extension}" : $"{baseName}-{suffix}{extension}";

        string root = ResolveRoot();
        string folder = Path.Combine(root, KeyFolder(docEntry, lineNumber));
        // Creates the root and the position folder as needed and leaves existing ones as they are.
        Directory.CreateDirectory(folder);

        string fullPath = Path.Combine(folder, fileName);
        await using FileStream fileStream = new(fullPath, FileMode.Create, FileAccess.Write);
        // Copies from the stream's current position to its end; await using closes the file before
        // the result is returned.
        await stream.CopyToAsync(fileStream);

        string documentUrl = $"/api/renriza/WorkOrderPositions/{docEntry}/{lineNumber}/documents/{Uri.EscapeDataString(fileName)}";
        return (fileName, documentUrl);
    }

    public Task<string?> GetFilePathAsync(int docEntry, int lineNumber, string fileName)
    {
        // Refuses empty names, "..", and either slash before touching the disk, and returns null
        // instead of throwing.
        if (string.IsNullOrEmpty(fileName) || fileName.Contains("..") || fileName.Contains('/') || fileName.Contains('\\'))
        {
            return Task.FromResult<string?>(null);
        }

        string root = ResolveRoot();
        string fullPath = Path.GetFullPath(Path.Combine(Path.Combine(root, KeyFolder(docEntry, lineNumber)), fileName));
        string fullRoot = Path.GetFullPath(root);

        if (!fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult<string?>(null);
        }

        return Task.FromResult(File.Exists(fullPath) ? fullPath : null);
    }

    public async Task DeleteAsync(int docEntry, int lineNumber, string fileName)
    {
        // Deletes only a path that passed the lookup's checks and exists; otherwise nothing
        // happens.
        string? path = await GetFilePathAsync(docEntry, lineNumber, fileName);
        if (path is not null)
        {
            File.Delete(path);
        }
    }

    private static string SanitizeFileNamePart(string name)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        // A run of dots becomes one, as the lookup refuses any name that contains "..".
        return Regex.Replace(new string(name.Where(c => !invalid.Contains(c)).ToArray()), @"\.{2,}", ".");
    }
}
