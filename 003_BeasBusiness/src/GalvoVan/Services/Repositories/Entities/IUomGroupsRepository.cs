using GalvoVan.Models.UnitOfMeasure.UomGroup;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source of unit-of-measure groups.
/// </summary>
public interface IUomGroupsRepository {
    IQueryable<UomGroupDto> Get();
}
