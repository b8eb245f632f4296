/*
 * Declares create, read, update and delete operations for internal maintenance tasks keyed by an
 * integer maintenanceNumber and exchanged as InternalMaintenanceDto.
 */
using BeasBusiness.Models.Maintenance.InternalMaintenance;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for internal maintenance tasks (<c>A_IntWerk</c>).
/// </summary>
public interface IInternalMaintenancesRepository
{
    IQueryable<InternalMaintenanceDto> Get();
    Task<InternalMaintenanceDto?> GetByKeyAsync(int maintenanceNumber);
    Task<InternalMaintenanceDto> CreateAsync(InternalMaintenanceDto dto, string currentUser);
    Task<InternalMaintenanceDto> UpdateAsync(int maintenanceNumber, InternalMaintenanceDto dto, string currentUser);
    /// <summary>
    /// Takes only the key and no currentUser, unlike Create and Update.
    /// </summary>
    Task DeleteAsync(int maintenanceNumber);
}
