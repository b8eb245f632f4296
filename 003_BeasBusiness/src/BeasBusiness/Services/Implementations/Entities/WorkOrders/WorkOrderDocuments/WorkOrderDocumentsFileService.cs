/*
 * Resolves a stored document of a work order to a full path under a fixed store directory. It
 * returns null when the name is unusable, when the path leaves the store, or when no file exists.
 */
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Hosting;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderDocuments;

public class WorkOrderDocumentsFileService : IWorkOrderDocumentsFileRepository
{
    private readonly IWebHostEnvironment environment;

    public WorkOrderDocumentsFileService(IWebHostEnvironment environment)
    {
        this.environment = environment;
    }

    public Task<string?> GetFilePathAsync(string docEntry, string fileName)
    {
        // Names containing "..", "/" or "\" are refused before any path is built, so the name
        // cannot climb out of the order folder.
        if (string.IsNullOrEmpty(fileName) || fileName.Contains("..") || fileName.Contains('/') || fileName.Contains('\\'))
            return Task.FromResult<string?>(null);

        string legacyBase = ServerLayout.LegacyStoreDirectory(environment.ContentRootPath, "workorder-documents");
        string path = Path.GetFullPath(Path.Combine(legacyBase, SanitizeId(docEntry), fileName));

        // The trailing separator keeps the prefix test from matching a sibling directory whose
        // name merely begins with the store name.
        string basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(legacyBase)) + Path.DirectorySeparatorChar;
        if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            return Task.FromResult<string?>(null);

        if (!File.Exists(path))
            return Task.FromResult<string?>(null);

        return Task.FromResult<string?>(path);
    }

    /// <summary>
    /// Drops invalid file-name characters, slashes and dots from the id. For example "12/../a"
    /// becomes "12a", which keeps the folder one level deep.
    /// </summary>
    private static string SanitizeId(string docEntry)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        return new string(docEntry
            .Where(c => !invalid.Contains(c) && c != '/' && c != '\\' && c != '.')
            .ToArray());
    }
}
