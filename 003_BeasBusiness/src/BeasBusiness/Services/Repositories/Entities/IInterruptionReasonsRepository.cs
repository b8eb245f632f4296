using BeasBusiness.Models.InterruptionReason;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Interruption reasons are keyed by a string reason id.
    /// </summary>
    public interface IInterruptionReasonsRepository
    {
        IQueryable<InterruptionReasonDto> Get();

        // CFL-driven read. Filters by the current user's ENNO-range visibility for resources
        // (from BI_Resourcen.ENNOvon/ENNOBis) and the user's plant authorization for the plant.
        IQueryable<InterruptionReasonDto> GetForCfl(string resourceType, string currentUser, string aplatzId);

        // Read for the reasons dropdown, with the same visibility as GetForCfl.
        IQueryable<InterruptionReasonDto> GetForCflDropdown(string resourceType, string currentUser, string aplatzId);

        /// <summary>
        /// Direct key lookup takes no user, so the visibility filtering of the CFL reads is not
        /// part of its signature.
        /// </summary>
        Task<InterruptionReasonDto> GetByKeyAsync(string reasonId);
        Task<InterruptionReasonDto> CreateAsync(InterruptionReasonDto dto, string currentUser);
        Task<InterruptionReasonDto> UpdateAsync(string reasonId, InterruptionReasonDto dto, string currentUser);
        Task DeleteAsync(string reasonId);
    }
}
