using BeasBusiness.Models.WorkOrder.ProjectStatus;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregat Projektstatus für Arbeitsaufträge. Read-only.
    /// </summary>
    public interface IProjectStatusesRepository
    {
        /// <summary>
        /// Liefert den gesamten Projektstatus-Bestand.
        /// </summary>
        IQueryable<ProjectStatusDto> Get();

        /// <summary>
        /// Liefert einen Projektstatus anhand seiner Id. Bei unbekanntem Schlüssel <see langword="null"/>.
        /// </summary>
        Task<ProjectStatusDto?> GetByKeyAsync(string statusId);
    }
}
