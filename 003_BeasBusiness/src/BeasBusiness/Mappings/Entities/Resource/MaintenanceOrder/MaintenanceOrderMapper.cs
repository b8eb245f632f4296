/*
 * Projects a maintenance-order row into its DTO. MaintenanceId, BaseObjectType and BaseObjectId
 * come from the linked maintenance object rather than from the order itself. Like the
 * maintenance-object mapping, it is an expression tree, so a query provider can use it inside
 * Select.
 */
namespace BeasBusiness.Mappings.Entities.Resource.MaintenanceOrder
{
    using System;
    using System.Linq.Expressions;
    using BeasBusiness.Models.Resource.MaintenanceOrder;
    using BeasBusiness.Models.Resource.MaintenanceObject;

    internal static class MaintenanceOrderMapper
    {
        /// <summary>
        /// If the order has no linked MaintenanceObject, those three fields come out null. The
        /// guards also stop Trim from being called on a null BaseObjectId.
        /// </summary>
        public static readonly Expression<Func<MaintenanceOrderDB, MaintenanceOrderDto>> FromDbToDto =
            db => new MaintenanceOrderDto
            {
                MaintenanceNumber = db.MaintenanceNumber,
                PlanId = db.PlanId,
                DocEntry = db.DocEntry,
                MaintenanceId = db.MaintenanceObject != null ? db.MaintenanceObject.MaintenanceId : null,
                Date = db.Date,
                Remarks = db.Remarks,
                Status = db.Status,
                WorkOrderId = db.WorkOrderId,
                BaseObjectType = db.MaintenanceObject != null ? db.MaintenanceObject.BaseObjectType : null,
                BaseObjectId = db.MaintenanceObject != null && db.MaintenanceObject.BaseObjectId != null
                    ? db.MaintenanceObject.BaseObjectId.Trim()
                    : null,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };
    }
}
