using System.Threading.Tasks;
using BeasBusiness.Models.UserState;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Per-user JSON app-state storage.
    /// </summary>
    public interface IUserStatesRepository
    {
        /// <summary>
        /// Null when not found.
        /// </summary>
        Task<UserStateDto?> GetByUserAndKeyAsync(string userCode, string stateKey);

        /// <summary>
        /// Returns the saved row.
        /// </summary>
        Task<UserStateDto> UpsertAsync(string userCode, string stateKey, string valueJson, int version);

        /// <summary>
        /// Removes one user's state under one key and leaves that user's other keys untouched.
        /// </summary>
        Task DeleteByUserAndKeyAsync(string userCode, string stateKey);
    }
}
