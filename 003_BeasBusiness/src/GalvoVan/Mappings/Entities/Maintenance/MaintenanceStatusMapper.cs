/*
 * Converts maintenance status data in two steps: a database row becomes a DTO, then the DTO
 * becomes a domain object without the created and modified audit fields.
 */
using BeasBusiness.Models.BeasStatus;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Maintenance
{
    internal static class MaintenanceStatusMapper
    {
        /// <summary>
        /// Kept as an expression tree so a LINQ provider can translate the projection; each numeric
        /// flag becomes true only when it equals exactly 1, so 0 or 2 both give false.
        /// </summary>
        public static readonly Expression<Func<MaintenanceStatusDB, MaintenanceStatusDto>> FromDbToDto = db => new MaintenanceStatusDto
        {
            StatusId = db.StatusId.Trim(),
            Description = db.Description,
            PercentId = db.PercentId,
            Locked = db.Locked == 1,
            SortId = db.SortId,
            SetLocked = db.SetLocked == 1,
            SetLockedReason = db.SetLockedReason,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

        /// <summary>
        /// StatusId is trimmed again here, and a null StatusId throws at this call.
        /// </summary>
        public static MaintenanceStatusDomain FromDtoToDomain(MaintenanceStatusDto dto) => new MaintenanceStatusDomain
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
