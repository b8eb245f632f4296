/*
 * Stores uploaded pictures in one folder and finds existing pictures there again. The folder comes
 * from the SapImages RootPath option when it is set, and otherwise from the auth repository's
 * bitmap path; both public methods resolve it again on each call. GetFilePathAsync maps a relative
 * name to a full path only when that path stays inside the folder and the file exists. UploadAsync
 * checks the extension, the cleaned name and the length, makes sure the folder exists, and then
 * either overwrites or creates the file new. It copies the stream into the file and removes the
 * partly written file if the copy fails. Bad input and folder problems are raised as
 * ValidationException.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.System.SapImages;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Services.Implementations.System.Images;

public class SapImagesService : ISapImagesRepository
{
    private const int MaxFileNameLength = 100;

    /// <summary>
    /// The entries include the leading dot and are matched ignoring case, so ".JPG" passes as well
    /// as ".jpg".
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions =
        new(StringComparer.OrdinalIgnoreCase) { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

    private readonly IAuthRepository authService;

    private readonly IOptions<SapImagesOptions> options;

    public SapImagesService(IAuthRepository authService, IOptions<SapImagesOptions> options)
    {
        this.authService = authService;
        this.options = options;
    }

    public async Task<string?> GetFilePathAsync(string fileName)
    {
        // Rooted names are rejected first because Path.Combine would drop the root and return the
        // rooted name unchanged.
        if (string.IsNullOrEmpty(fileName) || Path.IsPathRooted(fileName))
        {
            return null;
        }

        var rootPath = await ResolveRootAsync();

        if (string.IsNullOrWhiteSpace(rootPath))
        {
            return null;
        }

        var root = NormalizeRoot(rootPath);

        // GetFullPath resolves ".." segments, so with root C:\pics the name "..\x.png" becomes
        // C:\x.png and fails the prefix check below.
        var filePath = Path.GetFullPath(Path.Combine(root, fileName));

        // Adding the separator keeps a sibling folder such as C:\pics2 from passing as inside
        // C:\pics.
        if (filePath != root && !filePath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A missing file and a rejected name both give null, so callers cannot tell them apart.
        return File.Exists(filePath) ? filePath : null;
    }

    public async Task<SapImageUploadResult> UploadAsync(string originalFileName, Stream stream, bool overwrite)
    {
        var extension = FileNameSanitizer.Extension(originalFileName);

        if (!AllowedExtensions.Contains(extension))
        {
            throw new ValidationException(
                "File extension '" + extension + "' is not allowed. Allowed: " + string.Join(", ", AllowedExtensions));
        }

        var baseName = FileNameSanitizer.BaseName(originalFileName);

        if (baseName.Length == 0)
        {
            throw new ValidationException("The file name is empty after removing invalid characters.");
        }

        var fileName = baseName + extension;

        // The limit covers the base name plus the extension: a 97-character base name with ".jpeg"
        // makes 102 characters and is rejected.
        if (fileName.Length > MaxFileNameLength)
        {
            throw new ValidationException($"The file name must be at most {MaxFileNameLength} characters long.");
        }

        var rootPath = await ResolveRootAsync();

        if (string.IsNullOrWhiteSpace(rootPath))
        {
            throw new ValidationException(
                "No picture folder is configured (OADP.BitmapPath is empty and SapImages:RootPath is not set).");
        }

        var root = NormalizeRoot(rootPath);

        // An existing folder is left as it is; only access errors are turned into the not-writable
        // message here.
        CreateDirectory(root);

        var filePath = Path.Combine(root, fileName);

        // The name is escaped so that spaces and reserved characters survive in the query string.
        // A conflict result carries the same URL, which then points to the file already there.
        var url = "/api/system/images?path=" + Uri.EscapeDataString(fileName);

        FileStream? fileStream;

        if (overwrite)
        {
            // FileMode.Create truncates an existing file, so its old content is gone as soon as
            // the file opens.
            fileStream = Open(filePath, FileMode.Create);
        }
        else
        {
            // CreateNew fails if the file exists, so two uploads with one name cannot both write
            // it; the loser reports a conflict.
            fileStream = TryCreateNew(filePath);

            if (fileStream is null)
            {
                return new SapImageUploadResult(fileName, url, Conflict: true);
            }
        }

        // WriteAndCloseAsync takes over the stream and always disposes it.
        await WriteAndCloseAsync(fileStream, stream, filePath);

        return new SapImageUploadResult(fileName, url, Conflict: false);
    }

    /// <summary>
    /// Returns null only when opening fails with an IOException while the file exists, which means
    /// the name is taken. Other IO failures and access errors become validation errors instead.
    /// </summary>
    private static FileStream? TryCreateNew(string filePath)
    {
        try
        {
            return new FileStream(filePath, FileMode.CreateNew, FileAccess.Write);
        }
        catch (IOException) when (File.Exists(filePath))
        {
            return null;
        }
        catch (UnauthorizedAccessException)
        {
            throw NotWritable();
        }
        catch (IOException exception)
        {
            throw new ValidationException(
                "The picture could not be created in the picture folder: " + exception.Message);
        }
    }

    private static FileStream Open(string filePath, FileMode mode)
    {
        try
        {
            return new FileStream(filePath, mode, FileAccess.Write);
        }
        catch (UnauthorizedAccessException)
        {
            throw NotWritable();
        }
        catch (IOException exception)
        {
            throw new ValidationException(
                "The picture could not be written to the picture folder: " + exception.Message);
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
            throw NotWritable();
        }
    }

    /// <summary>
    /// One factory, so that the folder-creation path and both file-opening paths report a missing
    /// write permission with the same text.
    /// </summary>
    private static ValidationException NotWritable()
    {
        return new ValidationException(
            "The picture folder is not writable by the server. Check the folder permissions for the account the API runs under.");
    }

    /// <summary>
    /// The catch sits outside the await using, so the file handle is closed before the delete is
    /// tried. In overwrite mode a failed copy therefore removes the earlier picture as well.
    /// </summary>
    private static async Task WriteAndCloseAsync(FileStream fileStream, Stream source, string filePath)
    {
        try
        {
            await using (fileStream)
            {
                await source.CopyToAsync(fileStream);
            }
        }
        catch
        {
            TryDelete(filePath);

            throw;
        }
    }

    /// <summary>
    /// Failures are swallowed so that the exception rethrown by the caller is the original copy
    /// error.
    /// </summary>
    private static void TryDelete(string filePath)
    {
        try
        {
            File.Delete(filePath);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Trailing separators are trimmed so that "C:\pics\" and "C:\pics" give the same root, which
    /// the equality and prefix checks in GetFilePathAsync rely on.
    /// </summary>
    private static string NormalizeRoot(string root)
    {
        return Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// A whitespace-only configured path counts as unset and falls through to the auth repository.
    /// </summary>
    private async Task<string?> ResolveRootAsync()
    {
        var configured = options.Value.RootPath;

        if (!string.IsNullOrWhiteSpace(configured))
        {
            return configured;
        }

        return await authService.GetBitmapPathAsync();
    }
}
