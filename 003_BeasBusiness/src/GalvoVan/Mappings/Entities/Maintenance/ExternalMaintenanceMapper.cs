/*
 * Projects a maintenance-object database row onto an external maintenance DTO, copying each field
 * under the same name. The one conversion is the numeric block flag, which becomes a boolean. The
 * mapping is held as an expression tree rather than a compiled delegate. It can therefore be
 * handed to an IQueryable Select for a query provider to translate, or compiled with Compile for
 * in-memory use.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
namespace BeasBusiness.Mappings.Entities.Maintenance
{
    internal static class ExternalMaintenanceMapper
    {
        /// <summary>
        /// Because this is an object initializer inside an expression, any DTO property not
        /// assigned here keeps its default value. A new property therefore needs its own line.
        /// Block is true only when the stored value equals 1, so 0, 2 or any other value all map to
        /// false.
        /// </summary>
        public static readonly Expression<Func<MaintenanceObjectDB, ExternalMaintenanceDto>> FromDbToDto = db => new ExternalMaintenanceDto
        {
            MaintenanceNumber = db.MaintenanceNumber,
            MaintenanceId = db.MaintenanceId,
            Description = db.Description,
            Remarks = db.Remarks,
            Status = db.Status,
            BaseObjectType = db.BaseObjectType,
            BaseObjectId = db.BaseObjectId,
            BaseDocEntry = db.BaseDocEntry,
            BaseLineNum = db.BaseLineNum,
            BaseLineNum2 = db.BaseLineNum2,
            BaseDocumentType = db.BaseDocumentType,
            EquipmentId = db.EquipmentId,
            ItemCode = db.ItemCode,
            ItemName = db.ItemName,
            SerialNumber = db.SerialNumber,
            CustomerReference = db.CustomerReference,
            Classification = db.Classification,
            DrawingNumber = db.DrawingNumber,
            CardCode = db.CardCode,
            ContactPerson = db.ContactPerson,
            SupplierCardCode = db.SupplierCardCode,
            SupplierInformation = db.SupplierInformation,
            LocationAddress = db.LocationAddress,
            LocationContactPerson = db.LocationContactPerson,
            LocationPhone = db.LocationPhone,
            ColorId = db.ColorId,
            BitmapName = db.BitmapName,
            Block = db.Block == 1,
            BlockReason = db.BlockReason,
            BlockedBy = db.BlockedBy,
            BlockDate = db.BlockDate,
            Counter = db.Counter,
            CounterDate = db.CounterDate,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            UDF5 = db.UDF5,
            UDF6 = db.UDF6,
            UDF7 = db.UDF7,
            UDF8 = db.UDF8,
            UDF9 = db.UDF9,
            UDF10 = db.UDF10,
            UDF11 = db.UDF11,
            UDF12 = db.UDF12,
            UDF13 = db.UDF13,
            UDF14 = db.UDF14,
            UDF15 = db.UDF15,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
