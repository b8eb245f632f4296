/*
 * Manages a folder of uploaded icons. It lists them newest first, stores uploads under random
 * names after checking extension and size, deletes them, and maps names to paths confined to the
 * folder. EnsureSettingsAsync loads the folder, size limit and allowed extensions from three setup
 * rows in one query, applies fallbacks, and caches the result in _settings. Every public method
 * reaches it first, either directly or through GetFilePathAsync.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.CustomIcon;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.CustomIcons;

public class CustomIconsService : ICustomIconsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IWebHostEnvironment environment;
    private readonly TenantProvider tenantProvider;
    /// <summary>
    /// Cached settings. They are filled on first use and never refreshed for the life of this
    /// instance.
    /// </summary>
    private CustomIconsSettings? _settings;

    public CustomIconsService(BeasDbContext beasContext, IWebHostEnvironment environment, TenantProvider tenantProvider)
    {
        this.beasContext = beasContext;
        this.environment = environment;
        this.tenantProvider = tenantProvider;
    }

    private async Task<CustomIconsSettings> EnsureSettingsAsync()
    {
        if (_settings is not null)
            return _settings;

        string? iconsPath = null;
        string? maxSize = null;
        string? allowedExt = null;

        using (var command = beasContext.Database.GetDbConnection().CreateCommand())
        {
            await beasContext.Database.OpenConnectionAsync().ConfigureAwait(false);
            try
            {
                var provider = tenantProvider.GetProvider();
                // The provider picks bracket or double-quote quoting and the matching casing of
                // the value column. All three codes are read in one query.
                command.CommandText = provider == "MSSQL"
                    ? "SELECT [Code], [U_BEAS_VALUE]\nFROM [@BEASWEB_SYS_SETUP]\nWHERE [Code] IN ('CustomIconsPath', 'CustomIconsMaxSize', 'CustomIconsAllowedExtensions')"
                    : "SELECT \"Code\", \"U_beas_value\"\nFROM \"@BEASWEB_SYS_SETUP\"\nWHERE \"Code\" IN ('CustomIconsPath', 'CustomIconsMaxSize', 'CustomIconsAllowedExtensions')";

                // NULL columns become empty strings and values are trimmed. If a code appears more
                // than once, the last row read wins.
                var results = new Dictionary<string, string>();
                using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
                while (await reader.ReadAsync().ConfigureAwait(false))
                {
                    var code = reader.IsDBNull(0) ? "" : reader.GetString(0).Trim();
                    var value = reader.IsDBNull(1) ? "" : reader.GetString(1).Trim();
                    results[code] = value;
                }

                // When a code is absent, TryGetValue sets the variable to null, which triggers the
                // default below.
                results.TryGetValue("CustomIconsPath", out iconsPath);
                results.TryGetValue("CustomIconsMaxSize", out maxSize);
                results.TryGetValue("CustomIconsAllowedExtensions", out allowedExt);
            }
            finally
            {
                await beasContext.Database.CloseConnectionAsync().ConfigureAwait(false);
            }
        }

        string iconsDirectory;
        if (!string.IsNullOrWhiteSpace(iconsPath))
        {
            iconsDirectory = iconsPath;
        }
        else
        {
            // Same fallback as the BMP icons: AppData/custom-icons at the content root or the
            // nearest parent that has it. If none is found, the unfound path under the content
            // root is kept.
            iconsDirectory = Path.Combine(environment.ContentRootPath, "AppData", "custom-icons");
            if (!Directory.Exists(iconsDirectory))
            {
                var dir = environment.ContentRootPath;
                while (dir != null)
                {
                    var candidate = Path.Combine(dir, "AppData", "custom-icons");
                    if (Directory.Exists(candidate))
                    {
                        iconsDirectory = candidate;
                        break;
                    }

                    dir = Path.GetDirectoryName(dir);
                }
            }
        }

        // A missing or non-integer value, such as "512KB", gives 524288 bytes (512 × 1024). The
        // value is already trimmed, so " 1000 " parses as 1000.
        var maxFileSizeBytes = long.TryParse(maxSize, out var parsedSize) ? parsedSize : 524288L; // default 512 KB
        // A configured list is split on commas, trimmed, and stripped of empty entries, so ".png,
        // .gif,," becomes [".png", ".gif"]. Uploads are matched case-sensitively against a
        // lowercased extension, so entries only match when they are lowercase and include the dot.
        var allowedExtensions = string.IsNullOrWhiteSpace(allowedExt)
            ? new[] { ".png", ".jpg", ".jpeg", ".svg", ".webp" }
            : allowedExt.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        _settings = new CustomIconsSettings(iconsDirectory, maxFileSizeBytes, allowedExtensions);
        return _settings;
    }

    public async Task<CustomIconDto[]> GetAllAsync()
    {
        var settings = await EnsureSettingsAsync();
        var iconsDirectory = settings.IconsDirectory;
        if (!Directory.Exists(iconsDirectory))
            return [];

        // FileName and OriginalName are both the stored name, since the upload's original name is
        // not kept on disk. The list is ordered by file creation time, newest first.
        return Directory.GetFiles(iconsDirectory)
            .Select(filePath =>
            {
                var fileInfo = new FileInfo(filePath);
                return new CustomIconDto
                {
                    FileName = fileInfo.Name,
                    OriginalName = fileInfo.Name,
                    Url = $"api/system/custom-icons/{fileInfo.Name}",
                    SizeBytes = fileInfo.Length,
                    UploadedAt = fileInfo.CreationTimeUtc,
                };
            })
            .OrderByDescending(i => i.UploadedAt)
            .ToArray();
    }

    public async Task<CustomIconDto> UploadAsync(string originalFileName, Stream stream)
    {
        var settings = await EnsureSettingsAsync();
        // "Logo.PNG" gives ".png". A name with no extension gives "", which can never be in the
        // list, so it is rejected.
        var extension = Path.GetExtension(originalFileName).ToLowerInvariant();
        if (!settings.AllowedExtensions.Contains(extension))
            throw new InvalidOperationException($"File extension '{extension}' is not allowed. Allowed: {string.Join(", ", settings.AllowedExtensions)}");

        // Relies on the stream reporting Length, which only a seekable stream does.
        if (stream.Length > settings.MaxFileSizeBytes)
            throw new InvalidOperationException($"File size ({stream.Length} bytes) exceeds the maximum allowed ({settings.MaxFileSizeBytes} bytes).");

        var iconsDirectory = settings.IconsDirectory;
        // Creates the folder if needed and does nothing if it already exists.
        Directory.CreateDirectory(iconsDirectory);

        // The stored name is the first 8 hex characters of a new GUID plus the extension, for
        // example "3f2a9c1b.png".
        var uniqueName = Guid.NewGuid().ToString("N")[..8];
        var fileName = $"{uniqueName}{extension}";
        var filePath = Path.Combine(iconsDirectory, fileName);

        // The using block closes the file before FileInfo reads its size and creation time.
        using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            await stream.CopyToAsync(fileStream).ConfigureAwait(false);

        var info = new FileInfo(filePath);
        return new CustomIconDto
        {
            FileName = fileName,
            OriginalName = originalFileName,
            Url = $"api/system/custom-icons/{fileName}",
            SizeBytes = info.Length,
            UploadedAt = info.CreationTimeUtc,
        };
    }

    /// <summary>
    /// Throws FileNotFoundException when GetFilePathAsync rejects the name or the file does not
    /// exist.
    /// </summary>
    public async Task DeleteAsync(string fileName)
    {
        var filePath = await GetFilePathAsync(fileName);
        if (filePath is null)
            throw new FileNotFoundException($"Custom icon '{fileName}' not found.");

        File.Delete(filePath);
    }

    /// <summary>
    /// Forward slashes become the platform separator, so names may include subfolders. The name is
    /// rejected if it contains "..", or if its full path does not start with the full folder path
    /// (compared ordinally, ignoring case).
    /// </summary>
    public async Task<string?> GetFilePathAsync(string fileName)
    {
        if (fileName.Contains(".."))
            return null;

        var settings = await EnsureSettingsAsync();
        var iconsDirectory = settings.IconsDirectory;
        var safeName = fileName.Replace('/', Path.DirectorySeparatorChar);
        var filePath = Path.GetFullPath(Path.Combine(iconsDirectory, safeName));
        var baseDir = Path.GetFullPath(iconsDirectory);
        if (!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            return null;

        return File.Exists(filePath) ? filePath : null;
    }

    /// <summary>
    /// True only when GetFilePathAsync accepts the name and the file exists.
    /// </summary>
    public async Task<bool> ExistsAsync(string fileName)
    {
        return await GetFilePathAsync(fileName) is not null;
    }

    /// <summary>
    /// Immutable settings snapshot built once by EnsureSettingsAsync.
    /// </summary>
    private record CustomIconsSettings(string IconsDirectory, long MaxFileSizeBytes, string[] AllowedExtensions);
}
