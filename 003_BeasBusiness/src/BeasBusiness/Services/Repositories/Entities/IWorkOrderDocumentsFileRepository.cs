/*
 * Resolves a work-order document's file path from docEntry and file name; result may be null.
 */
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrderDocumentsFileRepository
    {
        Task<string?> GetFilePathAsync(string docEntry, string fileName);
    }
}
