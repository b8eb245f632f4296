using BeasBusiness.Models.Priority;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Prioritäten.
    /// </summary>
    public interface IPrioritiesRepository
    {
        /// <summary>Liefert den gesamten Bestand der Prioritäten.</summary>
        IQueryable<PriorityDto> Get();

        /// <summary>Liefert eine Priorität nach ihrer Id. Bei fehlendem Record <see langword="null"/>.</summary>
        Task<PriorityDto?> GetByKeyAsync(string priorityId);

        /// <summary>
        /// Legt eine neue Priorität an.
        /// </summary>
        Task<PriorityDto> CreateAsync(PriorityDto dto, string currentUser);

        /// <summary>Aktualisiert eine Priorität. Bei fehlendem Record <see langword="null"/>.</summary>
        Task<PriorityDto?> UpdateAsync(string priorityId, PriorityDto dto, string currentUser);

        /// <summary>Löscht eine Priorität.</summary>
        Task DeleteAsync(string priorityId);
    }
}
