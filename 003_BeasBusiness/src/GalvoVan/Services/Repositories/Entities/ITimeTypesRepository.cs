using GalvoVan.Models.TimeType;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source of time types.
/// </summary>
public interface ITimeTypesRepository {
    IQueryable<TimeTypeDto> Get();
}
