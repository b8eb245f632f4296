/*
 * Projects maintenance-object database rows into internal maintenance DTOs with a single reusable
 * expression tree. Every DTO member is copied straight from the row field of the same name, except
 * the block flag, which is turned from a number into a boolean.
 */
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Maintenance;

internal static class InternalMaintenanceMapper
{
    /// <summary>
    /// Kept as an Expression rather than a Func, so it can be handed to Queryable.Select and
    /// translated by a LINQ provider into the query itself, or compiled with Compile() for use in
    /// memory.
    /// </summary>
    public static readonly Expression<Func<MaintenanceObjectDB, InternalMaintenanceDto>> FromDbToDto = db => new InternalMaintenanceDto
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
