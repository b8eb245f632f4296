/*
 * Converts work-order status records from the database shape into a transfer object, then into a
 * domain object. The first step is an expression tree, so it can serve as a query projection; the
 * second runs in memory.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;

namespace BeasBusiness.Mappings.Entities.WorkOrder
{
    internal static class WorkOrderStatusMapper
    {
        /// <summary>
        /// Only a stored value of exactly 1 makes Locked or SetLocked true; 0, 2 or any other
        /// number gives false. StatusId is trimmed, so "REL  " becomes "REL".
        /// </summary>
        public static readonly Expression<Func<WorkOrderStatusDB, WorkOrderStatusDto>> FromDbToDto =
            db => new WorkOrderStatusDto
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
        /// The created and modified timestamps and users are not carried over. A null StatusId
        /// throws at Trim.
        /// </summary>
        public static WorkOrderStatusDomain FromDtoToDomain(WorkOrderStatusDto dto) => new()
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
