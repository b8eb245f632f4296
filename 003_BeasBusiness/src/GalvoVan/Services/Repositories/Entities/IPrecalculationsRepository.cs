using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for precalculations.
/// Only allowed operations: read and cost update.
/// No CREATE or DELETE.
/// </summary>
public interface IPrecalculationsRepository
{
    /// <summary>
    /// Read-only query; see UpdateAsync for the only write.
    /// </summary>
    IQueryable<PrecalculationDto> Get();

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    Task<PrecalculationDto?> GetByKeyAsync(int id);

    /// <summary>
    /// The only write on precalculations; returns null when the id does not exist.
    /// </summary>
    Task<PrecalculationDto?> UpdateAsync(int id, PrecalculationDto dto, string currentUser);
}
