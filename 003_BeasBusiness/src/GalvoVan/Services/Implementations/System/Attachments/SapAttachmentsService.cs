using System.ComponentModel.DataAnnotations;
using System.IO;
using BeasBusiness.Models.System.SapAttachments;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Services.Implementations.System.Attachments;

/// <summary>
/// Resolves attachment paths against the attachments root folder: the
/// <see cref="SapAttachmentsOptions.RootPath"/> override when set, otherwise the database OADP.AttachPath.
/// </summary>
public class SapAttachmentsService : ISapAttachmentsRepository
{
    /// <summary>
    /// Extensions that may be attached, compared without regard to case — "Receipt.PDF" is as much a PDF
    /// as "Receipt.pdf". The file *content* is not inspected, so a renamed file is not caught here.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".svg", ".webp", ".gif", ".bmp",
        ".txt", ".csv", ".json", ".xml",
        ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx"
    };

    /// <summary>
    /// Longest path accepted for a stored attachment.
    /// </summary>
    private const int MaxPathLength = 300;

    /// <summary>
    /// Stores uploads under the sanitised original name and serves any rooted path that sits inside
    /// the resolved root.
    /// </summary>
    private readonly IAuthRepository authService;
    private readonly IOptions<SapAttachmentsOptions> options;

    public SapAttachmentsService(IAuthRepository authService, IOptions<SapAttachmentsOptions> options)
    {
        this.authService = authService;
        this.options = options;
    }

    /// <summary>
    /// The root of every attachment this service may serve, or <c>null</c> when nothing is
    /// configured. <see cref="GetFilePathAsync"/> uses it to confine download paths; keeping
    /// the resolution here means the upload and the download can never disagree on where
    /// the files actually live.
    /// </summary>
    private async Task<string?> ResolveRootAsync()
    {
        var configuredRoot = options.Value.RootPath;
        if (!string.IsNullOrWhiteSpace(configuredRoot))
            return configuredRoot;

        return await authService.GetAttachPathAsync();
    }

    public async Task<string?> GetFilePathAsync(string absolutePath)
    {
        // Only rooted paths are accepted, because a relative path would resolve against the
        // process's working directory rather than the root.
        if (string.IsNullOrWhiteSpace(absolutePath) || !Path.IsPathRooted(absolutePath))
            return null;

        // The root is re-resolved on every call, so a changed setup value applies immediately.
        var resolvedRoot = await ResolveRootAsync();
        if (string.IsNullOrWhiteSpace(resolvedRoot))
            return null;

        var rootPath = NormalizeRoot(resolvedRoot);
        // GetFullPath collapses ".." segments before the prefix check, so a path cannot climb out
        // of the root and still pass.
        var filePath = Path.GetFullPath(absolutePath);

        // The trailing separator stops a sibling folder from passing as a child of the root.
        if (!filePath.StartsWith(rootPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            return null;

        return File.Exists(filePath) ? filePath : null;
    }

    public async Task<SapAttachmentUploadResult> UploadAsync(
        string originalFileName, Stream stream)
    {
        var safeBase = FileNameSanitizer.BaseName(originalFileName);
        var extension = FileNameSanitizer.Extension(originalFileName);

        // The extension is checked before the base name, so a file with a disallowed type is
        // reported for its type even when its name is also empty.
        if (!AllowedExtensions.Contains(extension))
        {
            throw new ValidationException(
                $"File extension '{extension}' is not allowed. Allowed: {string.Join(", ", AllowedExtensions)}");
        }

        if (safeBase.Length == 0)
        {
            throw new ValidationException("The file name is empty after removing invalid characters.");
        }

        var configuredRoot = await ResolveRootAsync();
        if (string.IsNullOrWhiteSpace(configuredRoot))
        {
            throw new ValidationException(
                "No attachments folder is configured (OADP.AttachPath is empty and SapAttachments:RootPath is not set).");
        }

        var root = NormalizeRoot(configuredRoot);
        // The folder is created only after the extension and base-name checks pass, so a rejected
        // upload leaves nothing on disk.
        CreateDirectory(root);

        var fileName = safeBase + extension;
        var filePath = BuildPath(root, fileName);

        // Open the file *exclusively* (CreateNew). An existence check followed by a create
        // is not atomic: two concurrent uploads of the same name could both pass the check
        // and the second would overwrite the first. FileMode.CreateNew fails the open
        // instead, so only one request ever owns a given file name.
        var fileStream = OpenNew(filePath);
        if (fileStream is null)
        {
            // A file that merely shares the name must not be silently replaced, so a clash
            // gets a random suffix, appended to the base name *before* the extension.
            fileName = safeBase + $"-{Guid.NewGuid():N}"[..9] + extension;
            filePath = BuildPath(root, fileName);

            // Only one retry is made, so a second clash is reported to the caller rather than
            // retried again.
            fileStream = OpenNew(filePath)
                ?? throw new ValidationException(
                    $"A file named '{fileName}' already exists in the attachments folder.");
        }

        await WriteAndCloseAsync(fileStream, stream, filePath);

        // The full server path is escaped into the query string, and the download side confines
        // that path through GetFilePathAsync.
        var downloadUrl = "/api/system/sap-attachments?path=" + Uri.EscapeDataString(filePath);
        return new SapAttachmentUploadResult(fileName, filePath, downloadUrl);
    }

    /// <summary>
    /// Builds the target path and enforces the 300-char limit before anything touches the disk.
    /// </summary>
    private static string BuildPath(string directory, string fileName)
    {
        var filePath = Path.Combine(directory, fileName);
        if (filePath.Length > MaxPathLength)
        {
            throw new ValidationException(
                $"The resulting path must be at most {MaxPathLength} characters long.");
        }

        return filePath;
    }

    /// <summary>
    /// Creates the file exclusively, or returns <c>null</c> when the name is already taken so
    /// the caller can fall back to a disambiguated name.
    /// </summary>
    private static FileStream? OpenNew(string filePath)
    {
        try
        {
            return new FileStream(filePath, FileMode.CreateNew, FileAccess.Write);
        }
        catch (IOException) when (File.Exists(filePath))
        {
            // Returning null is reserved for a name that already exists; any other IO failure is
            // rethrown as a validation error.
            return null;
        }
        catch (UnauthorizedAccessException)
        {
            throw new ValidationException("The attachments folder is not writable by the server. Check the folder permissions for the account the API runs under.");
        }
        catch (IOException ex)
        {
            throw new ValidationException($"The file could not be created in the attachments folder: {ex.Message}");
        }
    }

    private static void CreateDirectory(string directory)
    {
        try
        {
            Directory.CreateDirectory(directory);
        }
        catch (UnauthorizedAccessException)
        {
            throw new ValidationException(
                "The attachments folder is not accessible to the server. Check the folder permissions for the account the API runs under.");
        }
    }

    /// <summary>
    /// Copies the stream to disk and closes the file exactly once, leaving no handle open so
    /// other applications can read the file. On failure the partial file is removed.
    /// </summary>
    private static async Task WriteAndCloseAsync(FileStream fileStream, Stream source, string filePath)
    {
        try
        {
            await using (fileStream)
                await source.CopyToAsync(fileStream);
        }
        catch
        {
            // Never leave a half-written file behind.
            TryDelete(filePath);
            throw;
        }
    }

    private static void TryDelete(string filePath)
    {
        // A failed delete is swallowed, so the original write error still reaches the caller.
        try { File.Delete(filePath); } catch { /* best effort */ }
    }

    /// <summary>
    /// Trailing separators are removed so that appending one separator gives exactly one, including
    /// when the configured root ends in a slash.
    /// </summary>
    private static string NormalizeRoot(string root) =>
        Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
}
