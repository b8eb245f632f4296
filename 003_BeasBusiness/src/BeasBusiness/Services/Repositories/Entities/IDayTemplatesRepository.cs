/*
 * Defines storage for day templates keyed by a string tagmusterId; create and update take the
 * acting user's name alongside the DTO, while delete needs only the key.
 */
using BeasBusiness.Models.ShiftDefinition;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IDayTemplatesRepository
    {
        IQueryable<DayTemplateDto> Get();
        Task<DayTemplateDto> GetByKeyAsync(string tagmusterId);
        Task<DayTemplateDto> CreateAsync(DayTemplateDto dto, string currentUser);
        Task<DayTemplateDto> UpdateAsync(string tagmusterId, DayTemplateDto dto, string currentUser);
        Task DeleteAsync(string tagmusterId);
    }
}
