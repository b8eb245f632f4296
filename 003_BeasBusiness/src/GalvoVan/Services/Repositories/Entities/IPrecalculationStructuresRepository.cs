using GalvoVan.Models.Precalculation;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>Repository for precalculation structure types.</summary>
public interface IPrecalculationStructuresRepository
{
    /// <summary>
    /// Read-only lookup with no write counterpart.
    /// </summary>
    IQueryable<PrecalculationStructureDto> Get();
}
