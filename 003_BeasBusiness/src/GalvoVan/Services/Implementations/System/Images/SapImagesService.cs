using System.ComponentModel.DataAnnotations;
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Services.Implementations.System.Images;

public class SapImagesService : ISapImagesRepository
{
    private readonly IFileStoreRootsRepository roots;

    public SapImagesService(IFileStoreRootsRepository roots)
    {
        this.roots = roots;
    }

    public async Task<string?> GetFilePathAsync(string fileName)
    {
        // A rooted name would make Path.Combine discard the root, so it is refused before
        // combining.
        if (string.IsNullOrEmpty(fileName) || Path.IsPathRooted(fileName))
        {
            return null;
        }

        string imagesRoot;

        try
        {
            imagesRoot = await roots.GetPicturesRootAsync();
        }
        catch (ValidationException)
        {
            // The configured location is missing or not in this server's location mapping.
            return null;
        }

        // Trailing separators are removed so the prefix check below always adds exactly one.
        var root = Path.GetFullPath(imagesRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var candidate = Path.GetFullPath(Path.Combine(root, fileName));

        // A traversal sequence ("../..") in the name is resolved by GetFullPath and falls
        // outside the root once it matters, so the containment check is what actually holds.
        if (!candidate.StartsWith($"{root}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return File.Exists(candidate) ? candidate : null;
    }
}
