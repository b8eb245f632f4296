/*
 * Answers, for a batch of item codes, which ones have parameters, returned as a hash set so
 * callers can check membership per code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemParametersRepository
    {
        Task<HashSet<string>> GetItemCodesWithParametersAsync(IReadOnlyCollection<string> itemCodes);
    }
}
