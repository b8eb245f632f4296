using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Download a single position-document attachment by its filename.
    /// </summary>
    public interface IWorkOrderPositionDocumentsFileRepository
    {
        /// <summary>
        /// Null when the position has no attachment with that name.
        /// </summary>
        Task<string?> GetFilePathAsync(int docEntry, int lineNumber, string fileName);
    }
}
