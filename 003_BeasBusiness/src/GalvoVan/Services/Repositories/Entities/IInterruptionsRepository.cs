/*
 * Declares create, read, update and delete operations for interruptions, exchanged as
 * InterruptionDto.
 */
using BeasBusiness.Models.Interruption;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for interruptions (<c>A_Stoerungen</c>).
/// </summary>
public interface IInterruptionsRepository
{
    IQueryable<InterruptionDto> Get();
    /// <summary>
    /// Each keyed call takes aplatzId and intNr together as one composite key.
    /// </summary>
    Task<InterruptionDto?> GetByKeyAsync(string aplatzId, int intNr);
    Task<InterruptionDto> CreateAsync(InterruptionDto dto, string currentUser);
    Task<InterruptionDto> UpdateAsync(string aplatzId, int intNr, InterruptionDto dto, string currentUser);
    Task DeleteAsync(string aplatzId, int intNr);
}
