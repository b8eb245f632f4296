using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for precalculation structure types.</summary>
public interface IPrecalculationStructuresRepository
{
    /// <summary>
    /// Read-only lookup with no write counterpart.
    /// </summary>
    IQueryable<PrecalculationStructureDto> Get();
}
