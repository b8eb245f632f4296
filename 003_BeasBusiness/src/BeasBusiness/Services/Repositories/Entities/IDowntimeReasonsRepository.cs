/*
 * Contract for reading and changing downtime reasons keyed by reason ID: a composable query, a
 * lookup that may yield null, and create, update and delete, where writes take the current user.
 */
using BeasBusiness.Models.DowntimeReason;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IDowntimeReasonsRepository
    {
        IQueryable<DowntimeReasonDto> Get();
        Task<DowntimeReasonDto?> GetByKeyAsync(string reasonId);
        Task<DowntimeReasonDto> CreateAsync(DowntimeReasonDto dto, string currentUser);
        Task<DowntimeReasonDto> UpdateAsync(string reasonId, DowntimeReasonDto dto, string currentUser);
        Task DeleteAsync(string reasonId);
    }
}
