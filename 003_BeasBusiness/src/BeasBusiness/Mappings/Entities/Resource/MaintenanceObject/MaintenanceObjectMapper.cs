/*
 * Projects a maintenance-object database row into its DTO, copying every listed column unchanged
 * except BaseObjectId, which is trimmed. The projection is an expression tree rather than a
 * compiled delegate, so it can be passed to a LINQ Select over a queryable source.
 */
namespace BeasBusiness.Mappings.Entities.Resource.MaintenanceObject
{
    using System;
    using System.Linq.Expressions;
    using BeasBusiness.Models.Resource.MaintenanceObject;

    internal static class MaintenanceObjectMapper
    {
        /// <summary>
        /// BaseObjectId is trimmed only when it is present. For example, "  A1 " becomes "A1", and
        /// a null value stays null instead of throwing.
        /// </summary>
        public static readonly Expression<Func<MaintenanceObjectDB, MaintenanceObjectDto>> FromDbToDto =
            db => new MaintenanceObjectDto
            {
                MaintenanceNumber = db.MaintenanceNumber,
                MaintenanceId = db.MaintenanceId,
                Description = db.Description,
                Remarks = db.Remarks,
                Type = db.Type,
                Status = db.Status,
                BaseObjectType = db.BaseObjectType,
                BaseObjectId = db.BaseObjectId != null ? db.BaseObjectId.Trim() : null,
                BaseDocEntry = db.BaseDocEntry,
                BaseLineNum = db.BaseLineNum,
                ItemCode = db.ItemCode,
                ItemName = db.ItemName,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };
    }
}
