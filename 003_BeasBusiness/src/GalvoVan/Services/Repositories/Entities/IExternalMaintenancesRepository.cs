/*
 * Declares create, read, update and delete operations for external maintenance tasks keyed by an
 * integer maintenanceNumber and exchanged as ExternalMaintenanceDto.
 */
using BeasBusiness.Models.Maintenance.ExternalMaintenance;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for external maintenance tasks (<c>A_FixWerk</c>).
/// </summary>
public interface IExternalMaintenancesRepository
{
    IQueryable<ExternalMaintenanceDto> Get();
    /// <summary>
    /// The nullable result means a missing maintenanceNumber comes back as null rather than a DTO.
    /// </summary>
    Task<ExternalMaintenanceDto?> GetByKeyAsync(int maintenanceNumber);
    Task<ExternalMaintenanceDto> CreateAsync(ExternalMaintenanceDto dto, string currentUser);
    Task<ExternalMaintenanceDto> UpdateAsync(int maintenanceNumber, ExternalMaintenanceDto dto, string currentUser);
    Task DeleteAsync(int maintenanceNumber);
}
