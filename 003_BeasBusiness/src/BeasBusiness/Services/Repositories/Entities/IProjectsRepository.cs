using BeasBusiness.Models.Project;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Schlüsselliste der Projekte. Read-only.
    /// </summary>
    public interface IProjectsRepository
    {
        /// <summary>
        /// Liefert den vollständigen Projektbestand.
        /// </summary>
        IQueryable<ProjectDto> Get();
    }
}
