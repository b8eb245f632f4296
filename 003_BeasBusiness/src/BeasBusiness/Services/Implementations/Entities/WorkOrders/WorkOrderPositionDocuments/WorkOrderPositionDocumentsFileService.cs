/*
 * Resolves a stored document of one work-order position to a full path. The folder is named from
 * the order and line numbers, and the result is null when the name is unusable, outside the store,
 * or missing.
 */
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Hosting;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderPositionDocuments;

public class WorkOrderPositionDocumentsFileService : IWorkOrderPositionDocumentsFileRepository
{
    private readonly IWebHostEnvironment environment;

    public WorkOrderPositionDocumentsFileService(IWebHostEnvironment environment)
    {
        this.environment = environment;
    }

    public Task<string?> GetFilePathAsync(int docEntry, int lineNumber, string fileName)
    {
        if (string.IsNullOrEmpty(fileName) || fileName.Contains("..") || fileName.Contains('/') || fileName.Contains('\\'))
            return Task.FromResult<string?>(null);

        string legacyBase = ServerLayout.LegacyStoreDirectory(environment.ContentRootPath, "work-order-position-documents");
        // DocEntry 100 with LineNumber 3 gives the folder "100-3". Because both are integers, no
        // id sanitising is needed here.
        string path = Path.GetFullPath(Path.Combine(legacyBase, $"{docEntry}-{lineNumber}", fileName));

        // The prefix check with a trailing separator is a second guard on top of the name filter.
        string basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(legacyBase)) + Path.DirectorySeparatorChar;
        if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            return Task.FromResult<string?>(null);

        return Task.FromResult(File.Exists(path) ? path : null);
    }
}
