/*
 * Builds maintenance object DTOs from database rows as an expression tree, so a LINQ provider can
 * translate the projection into its query instead of running it in memory. Fields are copied one
 * to one except the base object id.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Resource.MaintenanceObject;

namespace BeasBusiness.Mappings.Entities.Resource.MaintenanceObject
{
    internal static class MaintenanceObjectMapper
    {
        /// <summary>
        /// The null check keeps a missing BaseObjectId as null rather than calling Trim on it; a
        /// value such as "A1  " becomes "A1".
        /// </summary>
        public static readonly Expression<Func<MaintenanceObjectDB, MaintenanceObjectDto>> FromDbToDto = db => new()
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
            ModifiedUser = db.ModifiedUser,
        };
    }
}
