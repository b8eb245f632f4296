/*
 * Resolves a stored resource document to a full path on disk. It returns null when the name is
 * rejected, when the path leaves the document store, or when no such file exists.
 */
using System.Linq;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Hosting;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceDocuments
{
    public class ResourceDocumentsFileService : IResourceDocumentsFileRepository
    {
        private readonly IWebHostEnvironment environment;

        public ResourceDocumentsFileService(IWebHostEnvironment environment)
        {
            this.environment = environment;
        }

        public Task<string> GetFilePathAsync(string aplatzId, string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.Contains("..") || fileName.Contains('/') || fileName.Contains('\\'))
            {
                return Task.FromResult<string>(null);
            }

            var baseDirectory = ServerLayout.LegacyStoreDirectory(environment.ContentRootPath, "resource-documents");
            var candidate = Path.GetFullPath(Path.Combine(baseDirectory, SanitizeAplatzId(aplatzId), fileName));
            // The trailing separator makes the prefix test match whole directories, so a sibling
            // folder such as resource-documents2 does not count as inside the base.
            var basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDirectory)) + Path.DirectorySeparatorChar;
            if (!candidate.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult<string>(null);
            }

            return Task.FromResult(File.Exists(candidate) ? candidate : null);
        }

        /// <summary>
        /// Drops invalid file name characters, both slashes and dots, so an id of A.1/2 becomes
        /// A12; a null id makes Where throw.
        /// </summary>
        private static string SanitizeAplatzId(string aplatzId)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(aplatzId.Where(c => !invalid.Contains(c) && c != '/' && c != '\\' && c != '.').ToArray());
        }
    }
}
