/*
 * Lists the files in the server's Beas icons directory and maps a requested icon name back to a
 * full path inside that directory. When the directory is missing, GetAllAsync returns an empty
 * array; otherwise it returns one entry per file, sorted by name. Both methods finish
 * synchronously and wrap their result in a completed task.
 */
namespace BeasBusiness.Services.Implementations.System.BeasIcons;

using BeasBusiness.Models.CustomIcon;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.System;

/// <summary>
/// Lists and resolves the built-in Beas icons.
/// </summary>
public class BeasIconsService : IBeasIconsRepository
{
    public Task<CustomIconDto[]> GetAllAsync()
    {
        var dir = ServerLayout.BeasIconsDirectory;
        if (!Directory.Exists(dir))
            return Task.FromResult(Array.Empty<CustomIconDto>());

        var result = Directory.GetFiles(dir)
            .Select(filePath =>
            {
                var fi = new FileInfo(filePath);
                return new CustomIconDto
                {
                    FileName     = $"bmp/{fi.Name}",
                    OriginalName = fi.Name,
                    Url          = $"api/system/beas-icons/{fi.Name}",
                    SizeBytes    = fi.Length,
                    UploadedAt   = fi.CreationTimeUtc
                };
            })
            .OrderBy(i => i.OriginalName)
            .ToArray();

        return Task.FromResult(result);
    }

    public Task<string?> GetFilePathAsync(string fileName)
    {
        var dir = Path.GetFullPath(ServerLayout.BeasIconsDirectory);
        // Both paths are made absolute before the comparison, and the prefix ends with a
        // separator. With a directory of /srv/icons, a name that resolves to /srv/icons2/x.png is
        // therefore refused rather than matched as a prefix.
        var filePath = Path.GetFullPath(Path.Combine(dir, fileName));
        
        // Guard against directory traversal
        if (!filePath.StartsWith(Path.TrimEndingDirectorySeparator(dir) + Path.DirectorySeparatorChar, 
                                  StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult<string?>(null);
        }

        if (!File.Exists(filePath))
        {
            return Task.FromResult<string?>(null);
        }

        return Task.FromResult<string?>(filePath);
    }
}
