/*
 * Persists one home configuration per user code, stored as a JSON string with an integer version;
 * reads may yield null, while writes upsert or delete.
 */
using System.Threading.Tasks;
using BeasBusiness.Models.UserHomeConfig;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IUserHomeConfigsRepository
    {
        /// <summary>
        /// The nullable return type means a user code may have no saved configuration.
        /// </summary>
        Task<UserHomeConfigDto?> GetByUserAsync(string userCode);

        Task<UserHomeConfigDto> UpsertAsync(string userCode, string configJson, int version);

        Task DeleteByUserAsync(string userCode);
    }
}
