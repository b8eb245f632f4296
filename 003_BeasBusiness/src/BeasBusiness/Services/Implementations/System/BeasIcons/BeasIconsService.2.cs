/*
 * Gives read-only access to a folder of icon files. The folder comes from the 'BeasIconsPath'
 * setup row, or else from an AppData/beas-icons folder found at or above the content root.
 * EnsureBmpDirectoryAsync works out the folder and caches it, and both public methods call it
 * first. GetAllAsync lists the files as DTOs sorted by name. GetFilePathAsync returns a full path
 * only when the file exists and stays inside the folder.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.CustomIcon;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.BeasIcons;

public class BeasIconsService : IBeasIconsRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IWebHostEnvironment environment;
    private readonly TenantProvider tenantProvider;
    /// <summary>
    /// Cached folder path. It stays null until the first resolution and is never reset, so this
    /// instance will not see a later change to the setup row.
    /// </summary>
    private string? _bmpDirectory;

    public BeasIconsService(BeasDbContext beasContext, IWebHostEnvironment environment, TenantProvider tenantProvider)
    {
        this.beasContext = beasContext;
        this.environment = environment;
        this.tenantProvider = tenantProvider;
    }

    /// <summary>
    /// Uses the trimmed setup value when it is not blank. Otherwise it uses the content-root
    /// fallback, and it caches whichever result it gets.
    /// </summary>
    private async Task<string> EnsureBmpDirectoryAsync()
    {
        if (_bmpDirectory is not null)
            return _bmpDirectory;

        string? configuredPath = null;

        using (var command = beasContext.Database.GetDbConnection().CreateCommand())
        {
            // The raw command needs an open connection. The finally block closes it again even
            // when the query throws.
            await beasContext.Database.OpenConnectionAsync().ConfigureAwait(false);
            try
            {
                // The provider string picks the SQL dialect. MSSQL uses bracket quoting and
                // U_BEAS_VALUE, while any other provider uses double quotes and the column name
                // U_beas_value.
                var provider = tenantProvider.GetProvider();
                command.CommandText = provider == "MSSQL"
                    ? "SELECT [U_BEAS_VALUE]\r\nFROM [@BEASWEB_SYS_SETUP]\r\nWHERE [Code] = 'BeasIconsPath'"
                    : "SELECT \"U_beas_value\"\r\nFROM \"@BEASWEB_SYS_SETUP\"\r\nWHERE \"Code\" = 'BeasIconsPath'";

                var scalarResult = await command.ExecuteScalarAsync().ConfigureAwait(false);
                // A missing row (null) and a NULL column (DBNull) both leave configuredPath null,
                // so the fallback is used.
                if (scalarResult != null && scalarResult != DBNull.Value)
                {
                    var configured = scalarResult.ToString()?.Trim() ?? "";
                    if (!string.IsNullOrWhiteSpace(configured))
                        configuredPath = configured;
                }
            }
            finally
            {
                await beasContext.Database.CloseConnectionAsync().ConfigureAwait(false);
            }
        }

        if (!string.IsNullOrWhiteSpace(configuredPath))
        {
            _bmpDirectory = configuredPath;
        }
        else
        {
            // Walks up from the content root one parent at a time. For example, from /srv/app/bin
            // it checks /srv/app/bin/AppData/beas-icons, then /srv/app/AppData/beas-icons, and so
            // on until GetDirectoryName returns null at the root. If no folder is found, bmpDir
            // keeps the path under the content root even though it does not exist, and that path
            // is cached.
            var bmpDir = Path.Combine(environment.ContentRootPath, "AppData", "beas-icons");
            if (!Directory.Exists(bmpDir))
            {
                var dir = environment.ContentRootPath;
                while (dir != null)
                {
                    var candidate = Path.Combine(dir, "AppData", "beas-icons");
                    if (Directory.Exists(candidate))
                    {
                        bmpDir = candidate;
                        break;
                    }

                    dir = Path.GetDirectoryName(dir);
                }
            }
            _bmpDirectory = bmpDir;
        }

        return _bmpDirectory!;
    }

    public async Task<CustomIconDto[]> GetAllAsync()
    {
        var bmpDir = await EnsureBmpDirectoryAsync();
        // A missing folder gives an empty list instead of an exception.
        if (!Directory.Exists(bmpDir))
            return [];

        return Directory.GetFiles(bmpDir)
            .Select(filePath =>
            {
                var fi = new FileInfo(filePath);
                var fileName = $"bmp/{fi.Name}";
                return new CustomIconDto
                {
                    FileName = fileName,
                    OriginalName = fi.Name,
                    Url = $"api/system/beas-icons/{fi.Name}",
                    SizeBytes = fi.Length,
                    UploadedAt = fi.CreationTimeUtc,
                };
            })
            .OrderBy(i => i.OriginalName)
            .ToArray();
    }

    public async Task<string?> GetFilePathAsync(string fileName)
    {
        // Rejects any name that contains "..", even a harmless one like "a..b.bmp".
        if (fileName.Contains(".."))
            return null;

        var bmpDir = await EnsureBmpDirectoryAsync();
        var filePath = Path.GetFullPath(Path.Combine(bmpDir, fileName));
        var baseDir = Path.GetFullPath(bmpDir);
        // Adds the trailing separator so the prefix test cannot match a sibling folder. Without
        // it, "/x/beas-icons2/f.bmp" would pass against "/x/beas-icons".
        if (!Path.EndsInDirectorySeparator(baseDir))
            baseDir += Path.DirectorySeparatorChar;
        if (!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            return null;

        // A missing file also returns null, so callers cannot tell it apart from a rejected name.
        return File.Exists(filePath) ? filePath : null;
    }
}
