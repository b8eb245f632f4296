/*
 * Looks up one journal by integer document entry, possibly yielding null.
 */
using BeasBusiness.Models.Journal;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IJournalsRepository
    {
        Task<JournalDto?> GetByKeyAsync(int docEntry);
    }
}
