using GalvoVan.Models.WeightUnit;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source of weight units.
/// </summary>
public interface IWeightUnitsRepository {
    IQueryable<WeightUnitDto> Get();
}
