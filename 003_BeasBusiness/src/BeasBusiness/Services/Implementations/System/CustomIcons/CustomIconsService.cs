/*
 * Stores, lists, resolves and deletes uploaded icon files in a directory chosen by the settings.
 * Every public method first calls EnsureSettingsAsync, which reads the folder, size limit and
 * extension list in one query, applies defaults and caches the result for this instance's
 * lifetime. Uploads are checked against those settings, then written by SaveIconAsync under a
 * random name, with a cap on the file count. Lookups, existence checks and deletes all go through
 * GetFilePathAsync, so they share the same containment rules.
 */
namespace BeasBusiness.Services.Implementations.System.CustomIcons;

using global::System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Models.CustomIcon;
using BeasBusiness.Models.FileStore;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Manages custom record icons.
///
/// Settings resolution:
///   The icons directory can be overridden with one row in <c>@BEASWEB_SYS_SETUP</c> under
///   <c>CustomIconsPath</c>.  If the row is absent or blank, the location is
///   the server-managed icons directory (<see cref="ServerLayout.CustomIconsDirectory"/> under
///   the content root).
///
/// Upload:
///   The stream is saved under a server-generated name; any client-supplied path is discarded.
/// </summary>
public class CustomIconsService : ICustomIconsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IWebHostEnvironment environment;
    private readonly TenantProvider tenantProvider;

    // Cached settings — loaded once from DB, then reused
    private CustomIconsSettings? _settings;

    /// <summary>Highest number of icon files accepted in the directory; the cap keeps <see cref="GetAllAsync"/> bounded.</summary>
    internal const int MaxIconFiles = 1000;

    public CustomIconsService(BeasDbContext beasContext, IWebHostEnvironment environment, TenantProvider tenantProvider)
    {
        this.beasContext = beasContext;
        this.environment = environment;
        this.tenantProvider = tenantProvider;
    }

    // ---------------------------------------------------------------------------
    // Settings — single query for CustomIconsPath + CustomIconsMaxSize + CustomIconsAllowedExtensions
    // ---------------------------------------------------------------------------

    private async Task<CustomIconsSettings> EnsureSettingsAsync()
    {
        // Once loaded, the settings are reused for the rest of this instance's life, so later
        // changes to the table are not picked up by this instance.
        if (_settings != null) return _settings;

        // Fetch all three keys in one round-trip via a raw ADO.NET read on the BeasDbContext connection
        string? iconsPath      = null;
        string? maxSize        = null;
        string? allowedExt     = null;

        using (var command = beasContext.Database.GetDbConnection().CreateCommand())
        {
            // The connection is opened explicitly for the raw command and closed in the finally
            // block, even when the read throws.
            await beasContext.Database.OpenConnectionAsync();
            try
            {
                var provider = tenantProvider.GetProvider();
                // SQL Server quotes identifiers with brackets; any other provider gets double
                // quotes and a differently cased value column name.
                command.CommandText = provider == "MSSQL"
                    ? $"SELECT [Code], [U_BEAS_VALUE]\r\nFROM [@BEASWEB_SYS_SETUP]\r\nWHERE [Code] IN ('CustomIconsPath', 'CustomIconsMaxSize', 'CustomIconsAllowedExtensions')"
                    : $"SELECT \"Code\", \"U_beas_value\"\r\nFROM \"@BEASWEB_SYS_SETUP\"\r\nWHERE \"Code\" IN ('CustomIconsPath', 'CustomIconsMaxSize', 'CustomIconsAllowedExtensions')";

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // Codes and values are trimmed, and NULL becomes an empty string. Codes
                    // outside the three known ones are ignored, and if a code appears twice, the
                    // last row read wins.
                    var code = reader.IsDBNull(0) ? "" : reader.GetString(0).Trim();
                    var val  = reader.IsDBNull(1) ? "" : reader.GetString(1).Trim();
                    switch (code)
                    {
                        case "CustomIconsPath":              iconsPath  = val; break;
                        case "CustomIconsMaxSize":           maxSize    = val; break;
                        case "CustomIconsAllowedExtensions": allowedExt = val; break;
                    }
                }
            }
            finally { await beasContext.Database.CloseConnectionAsync(); }
        }

        // An empty or whitespace path falls back to the custom icons directory under the content
        // root.
        var resolvedPath = !string.IsNullOrWhiteSpace(iconsPath)
            ? iconsPath
            : ServerLayout.CustomIconsDirectory(environment.ContentRootPath);
        // A missing or non-numeric value gives 512 * 1024 = 524288 bytes. A parsed number is used
        // as a byte count, exactly as given.
        var resolvedMax  = long.TryParse(maxSize, out var mb) ? mb : 512 * 1024L;
        // Entries are trimmed, lower-cased and given a leading dot. For example, "PNG, .Svg"
        // becomes [".png", ".svg"].
        var resolvedExt  = !string.IsNullOrWhiteSpace(allowedExt)
            ? allowedExt.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(e => e.StartsWith('.') ? e.ToLowerInvariant() : "." + e.ToLowerInvariant())
                .ToArray()
            : new[] { ".png", ".jpg", ".jpeg", ".svg", ".webp" };

        _settings = new CustomIconsSettings(resolvedPath, resolvedMax, resolvedExt);
        return _settings;
    }

    public async Task<CustomIconDto[]> GetAllAsync()
    {
        var settings = await EnsureSettingsAsync();
        var dir = settings.IconsDirectory;
        if (!Directory.Exists(dir))
            return Array.Empty<CustomIconDto>();

        // Only files directly in the directory are listed, newest creation time first. The count
        // is bounded by the MaxIconFiles cap that SaveIconAsync enforces.
        return Directory.GetFiles(dir)
            .Select(filePath =>
            {
                var fi = new FileInfo(filePath);
                return new CustomIconDto
                {
                    FileName     = fi.Name,
                    OriginalName = fi.Name,
                    Url          = $"api/system/custom-icons/{fi.Name}",
                    SizeBytes    = fi.Length,
                    UploadedAt   = fi.CreationTimeUtc
                };
            })
            .OrderByDescending(i => i.UploadedAt)
            .ToArray();
    }

    public async Task<FileStoreRulesDto> GetRulesAsync()
    {
        var settings = await EnsureSettingsAsync();
        // Validation here is allow-list only, so the blocked list is always empty.
        return new FileStoreRulesDto
        {
            MaxSizeBytes      = settings.MaxFileSizeBytes,
            AllowedExtensions = settings.AllowedExtensions,
            BlockedExtensions = Array.Empty<string>()
        };
    }

    public async Task<CustomIconDto> UploadAsync(string originalFileName, Stream stream)
    {
        var settings  = await EnsureSettingsAsync();
        // The extension is lower-cased to match the normalized list. A name with no extension
        // yields an empty string, which is rejected unless the list contains it.
        var extension = Path.GetExtension(originalFileName).ToLowerInvariant();
        if (!settings.AllowedExtensions.Contains(extension))
            throw new InvalidOperationException(
                $"File extension '{extension}' is not allowed. Allowed: {string.Join(", ", settings.AllowedExtensions)}");
        // The size is checked before anything is written, so a rejected upload leaves no file
        // behind.
        if (stream.Length > settings.MaxFileSizeBytes)
            throw new InvalidOperationException(
                $"File size ({stream.Length} bytes) exceeds the maximum allowed ({settings.MaxFileSizeBytes} bytes).");

        var fileName = await SaveIconAsync(settings.IconsDirectory, extension, stream);
        var info = new FileInfo(Path.Combine(settings.IconsDirectory, fileName));

        // FileName is the generated name on disk, while OriginalName keeps the client's name for
        // display. The size is read back from the saved file.
        return new CustomIconDto
        {
            FileName     = fileName,
            OriginalName = originalFileName,
            Url          = $"api/system/custom-icons/{fileName}",
            SizeBytes    = info.Length,
            UploadedAt   = info.CreationTimeUtc
        };
    }

    /// <summary>
    /// Stores an icon under a server-generated name, refusing a directory that already holds
    /// <see cref="MaxIconFiles"/> entries. A failed or cancelled write removes its partial file
    /// (best-effort), so no half-written icon is left behind.
    /// </summary>
    internal static async Task<string> SaveIconAsync(string directory, string extension, Stream stream)
    {
        // The directory is created on demand, so the first upload also works when the folder does
        // not exist yet.
        Directory.CreateDirectory(directory);
        // Take stops the count at MaxIconFiles, so a very large folder is not fully enumerated
        // just to test the cap.
        if (Directory.EnumerateFiles(directory).Take(MaxIconFiles).Count() >= MaxIconFiles)
            throw new InvalidOperationException($"The icons folder already holds {MaxIconFiles} files. Delete icons that are no longer used before uploading another.");

        // A fresh GUID in N format plus the validated extension gives the stored name.
        // FileMode.CreateNew throws rather than overwrite an existing file.
        var fileName = $"{Guid.NewGuid():N}{extension}";
        var filePath = Path.Combine(directory, fileName);
        var dest = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write);
        try
        {
            await using (dest)
            {
                await stream.CopyToAsync(dest);
            }
        }
        catch (Exception ex)
        {
            // CreateNew makes a partial file, which would count against the cap until removed.
            if (!TryDelete(filePath))
                throw new IOException(ex.Message +
                    $" The partial icon file {fileName} could not be removed; delete it from the icons folder.", ex);
            // Once the partial file has been removed, the original exception is rethrown
            // unchanged.
            throw;
        }

        return fileName;
    }

    /// <summary>Deletes the file at <paramref name="path"/>, returning whether it is gone afterwards (a file already missing counts as gone).</summary>
    private static bool TryDelete(string path)
    {
        // File.Delete does not throw for a missing file, so a file that is already gone returns
        // true. Only IO and access errors are turned into false.
        try { File.Delete(path); return true; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }

    public async Task DeleteAsync(string fileName)
    {
        // Resolving through GetFilePathAsync applies the same containment and existence rules
        // before deleting. An unresolved name becomes FileNotFoundException.
        var path = await GetFilePathAsync(fileName);
        if (path == null)
            throw new FileNotFoundException($"Custom icon '{fileName}' not found.");
        File.Delete(path);
    }

    public async Task<string?> GetFilePathAsync(string fileName)
    {
        // Any name containing ".." is refused outright, even a harmless one such as a..png.
        if (fileName.Contains(".."))
            return null;

        var settings = await EnsureSettingsAsync();
        // Forward slashes are turned into the platform separator, so a name like sub/x.png can
        // address a subfolder.
        var safeName  = fileName.Replace('/', Path.DirectorySeparatorChar);
        var fullPath  = Path.GetFullPath(Path.Combine(settings.IconsDirectory, safeName));
        // The base path carries a trailing separator. With an icons directory of /data/icons, a
        // name resolving to /data/icons-old/x.png fails the prefix check.
        var basePath  = Path.TrimEndingDirectorySeparator(Path.GetFullPath(settings.IconsDirectory)) + Path.DirectorySeparatorChar;

        if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            return null;

        return File.Exists(fullPath) ? fullPath : null;
    }

    public async Task<bool> ExistsAsync(string fileName)
        => await GetFilePathAsync(fileName) != null;

    private record CustomIconsSettings(string IconsDirectory, long MaxFileSizeBytes, string[] AllowedExtensions);
}
