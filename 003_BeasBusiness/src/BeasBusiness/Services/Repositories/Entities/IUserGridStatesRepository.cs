using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.UserGridState;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Per-user / per-grid-or-tab state persistence (column visibility/width/sort/filter).
    /// </summary>
    public interface IUserGridStatesRepository
    {
        /// <summary>
        /// A composable query over all saved grid states for all users, so callers filter by user
        /// themselves.
        /// </summary>
        IQueryable<UserGridStateDto> Get();

        /// <summary>
        /// Null when not found.
        /// </summary>
        Task<UserGridStateDto?> GetByKeyAsync(string code);

        /// <summary>Create-if-missing / update-if-exists.</summary>
        Task<UserGridStateDto> UpsertAsync(UserGridStateDto dto);

        /// <summary>
        /// The single code key identifies one grid-state row.
        /// </summary>
        Task DeleteAsync(string code);

        /// <summary>Removes all rows owned by a user.</summary>
        Task DeleteAllForUserAsync(string userCode);
    }
}
