/*
 * Projects a maintenance order row and its plan row into one DTO, both as an expression for query
 * translation and as a compiled delegate for in-memory use. The order's linked maintenance object
 * supplies the maintenance id and base object fields, and the plan supplies only its remarks.
 */
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.MaintenanceOrder
{
    internal static class MaintenanceOrderMapper
    {
        /// <summary>
        /// Access through plan or db.MaintenanceObject is guarded, so a missing plan or object
        /// gives null fields rather than a null reference when the compiled delegate runs;
        /// BaseObjectId is trimmed only when both the object and its id exist.
        /// </summary>
        public static readonly Expression<Func<MaintenanceOrderDB, MaintenancePlanDB, MaintenanceOrderDto>> FromDbToDto = (db, plan) => new()
        {
            MaintenanceNumber = db.MaintenanceNumber,
            PlanId = db.PlanId,
            DocEntry = db.DocEntry,
            MaintenanceId = db.MaintenanceObject != null ? db.MaintenanceObject.MaintenanceId : null,
            Date = db.Date,
            Remarks = db.Remarks,
            Status = db.Status,
            WorkOrderId = db.WorkOrderId,
            ServiceCallId = db.ServiceCallId,
            RecurrenceId = db.RecurrenceId,

            PlanRemarks = plan != null ? plan.Remarks : null,

            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,

            Released = db.Released,
            ReleasedByPersonnelId = db.ReleasedByPersonnelId,
            ReleasedByName = db.ReleasedByName,
            ReleaseDate = db.ReleaseDate,
            ReleaseNotes = db.ReleaseNotes,

            BaseObjectType = db.MaintenanceObject != null ? db.MaintenanceObject.BaseObjectType : null,
            BaseObjectId = db.MaintenanceObject != null && db.MaintenanceObject.BaseObjectId != null ? db.MaintenanceObject.BaseObjectId.Trim() : null,

            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };

        /// <summary>
        /// Compiled once when the type initializes, so callers share one delegate. It must stay
        /// below FromDbToDto, because static field initializers run in textual order and
        /// FromDbToDto would still be null here otherwise.
        /// </summary>
        public static readonly Func<MaintenanceOrderDB, MaintenancePlanDB, MaintenanceOrderDto> ToDto = FromDbToDto.Compile();
    }
}
