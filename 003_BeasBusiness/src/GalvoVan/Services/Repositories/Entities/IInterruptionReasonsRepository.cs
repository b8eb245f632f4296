using BeasBusiness.Models.InterruptionReason;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for interruption reasons (<c>A_Stoergruende</c>).
/// </summary>
public interface IInterruptionReasonsRepository
{
    /// <summary>
    /// The unfiltered list. Use the CFL variants when the result must respect resource type, user
    /// and place of use.
    /// </summary>
    IQueryable<InterruptionReasonDto> Get();

    /// <summary>
    /// Interruption reasons for the CFL mode — only those visible for the
    /// resource type, current user and place of use.
    /// </summary>
    IQueryable<InterruptionReasonDto> GetForCfl(string resourceType, string currentUser, string aplatzId);

    /// <summary>
    /// CFL mode, but only the fields the dropdown labels and validators need.
    /// </summary>
    IQueryable<InterruptionReasonDto> GetForCflDropdown(string resourceType, string currentUser, string aplatzId);

    /// <summary>
    /// Single-row members are keyed by the string reason id. A null result means not found.
    /// </summary>
    Task<InterruptionReasonDto?> GetByKeyAsync(string reasonId);
    Task<InterruptionReasonDto> CreateAsync(InterruptionReasonDto dto, string currentUser);
    Task<InterruptionReasonDto> UpdateAsync(string reasonId, InterruptionReasonDto dto, string currentUser);
    Task DeleteAsync(string reasonId);
}
