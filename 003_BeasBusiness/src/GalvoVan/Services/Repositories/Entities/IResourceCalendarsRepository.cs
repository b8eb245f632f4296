using GalvoVan.Models.ResourceGroup;

namespace GalvoVan.Services.Repositories.Entities;

public interface IResourceCalendarsRepository
{
    /// <summary>
    /// Read-only query contract for resource calendar entries.
    /// </summary>
    IQueryable<ResourceCalendarDto> Get();
}
