/*
 * Defines storage for interruptions keyed by the pair aplatzId and intNr; lookup, update and
 * delete need both parts, while create receives no key arguments, only the DTO and the acting
 * user.
 */
using BeasBusiness.Models.Interruption;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IInterruptionsRepository
    {
        IQueryable<InterruptionDto> Get();
        Task<InterruptionDto> GetByKeyAsync(string aplatzId, int intNr);
        Task<InterruptionDto> CreateAsync(InterruptionDto dto, string currentUser);
        Task<InterruptionDto> UpdateAsync(string aplatzId, int intNr, InterruptionDto dto, string currentUser);
        Task DeleteAsync(string aplatzId, int intNr);
    }
}
