using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Maps a document cross-reference to a file on disk under the documents base folder.
    /// </summary>
    public interface IDocumentsFileRepository
    {
        /// <summary>
        /// Resolves an on-disk path that exists and lies under the documents base folder; returns null if
        /// none was found or if the file is missing.
        /// </summary>
        Task<string> GetFilePathAsync(string type, string identifier, string fileName);

        /// <summary>
        /// Decodes a "/api/documents/{type}/{identifier}/files/{name}" cross-reference. Returns false if
        /// the cross-reference is external (different host/path).
        /// </summary>
        bool TryParseOwnedUrl(string crossReference, out string type, out string identifier, out string fileName);
    }
}
