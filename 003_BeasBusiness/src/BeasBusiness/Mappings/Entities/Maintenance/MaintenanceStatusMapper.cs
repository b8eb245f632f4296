/*
 * Converts maintenance statuses in two steps: an expression projects database rows into DTOs,
 * turning integer flags into booleans, and a method builds a domain object from a DTO using a
 * subset of its fields.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;

namespace BeasBusiness.Mappings.Entities.Maintenance;

internal static class MaintenanceStatusMapper
{
    /// <summary>
    /// A flag is true only when it equals 1, so 0 or any other value maps to false; HasSortId
    /// records whether SortId was non-null.
    /// </summary>
    public static readonly Expression<Func<MaintenanceStatusDB, MaintenanceStatusDto>> FromDbToDto =
        db => new MaintenanceStatusDto
        {
            StatusId = db.StatusId.Trim(),
            Type = db.Type,
            Description = db.Description,
            PercentId = db.PercentId,
            Locked = db.Locked == 1,
            SortId = db.SortId,
            HasSortId = db.SortId != null,
            SetLocked = db.SetLocked == 1,
            SetLockedReason = db.SetLockedReason,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>
    /// Type, HasSortId and the created/modified timestamps and users are dropped; StatusId is
    /// trimmed again.
    /// </summary>
    public static MaintenanceStatusDomain FromDtoToDomain(MaintenanceStatusDto dto)
    {
        return new MaintenanceStatusDomain
        {
            StatusId = dto.StatusId.Trim(),
            Description = dto.Description,
            PercentId = dto.PercentId,
            Locked = dto.Locked,
            SortId = dto.SortId,
            SetLocked = dto.SetLocked,
            SetLockedReason = dto.SetLockedReason
        };
    }
}
