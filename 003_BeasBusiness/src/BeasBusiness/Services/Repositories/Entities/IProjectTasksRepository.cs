using BeasBusiness.Models.Project;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Projektaufgaben. Read-only.
    /// </summary>
    public interface IProjectTasksRepository
    {
        /// <summary>
        /// Liefert den vollständigen Bestand der Projektaufgaben.
        /// </summary>
        IQueryable<ProjectTaskDto> Get();

        /// <summary>
        /// Liefert eine Projektaufgabe anhand ihres Schlüssels. Bei unbekanntem
        /// Schlüssel <see langword="null"/>.
        /// </summary>
        Task<ProjectTaskDto?> GetByKeyAsync(int prjuid);
    }
}
