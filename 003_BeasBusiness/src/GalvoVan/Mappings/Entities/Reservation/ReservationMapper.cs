/*
 * Defines an expression tree that projects a reservation database row into its DTO, for use as
 * IQueryable.Select(ReservationMapper.FromDbToDto). Nearly every property is copied straight from
 * the same-named column. The exceptions are the item name and inventory unit of measure, which are
 * read through the related Item navigation inside the same projection. Keeping it an Expression
 * lets a LINQ provider translate the whole mapping, including that navigation access, into the
 * query.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Reservation;

namespace BeasBusiness.Mappings.Entities.Reservation;

/// <summary>
/// Expression converter from the database entity to the DTO.
/// Usage:
///     IQueryable.Select(<entityNameInSingularForm>Mapper.FromDbToDto)
/// </summary>
internal static class ReservationMapper
{
    /// <summary>
    /// The conditional checks on db.Item make ItemName and ItemUom null when a reservation has no
    /// related Item, instead of dereferencing a missing object when the expression runs in memory.
    /// For example, a row whose Item is null still maps its ItemCode, while ItemName and ItemUom
    /// come back null.
    /// </summary>
    public static readonly Expression<Func<ReservationDB, ReservationDto>> FromDbToDto = db => new ReservationDto
    {
        DocEntry = db.DocEntry,
        LineNumber = db.LineNumber,
        DocDate = db.DocDate,
        ReservationType = db.ReservationType,
        BaseType = db.BaseType,
        BaseDocEntry = db.BaseDocEntry,
        BaseLineNum = db.BaseLineNum,
        BaseLineNum2 = db.BaseLineNum2,

        // ----- Shared data with previous classes
        ItemCode = db.ItemCode,
        ItemName = db.Item != null ? db.Item.ItemName : null,
        ItemUom = db.Item != null ? db.Item.InventoryUoMCode : null,
        WarehouseCode = db.WarehouseCode,
        BatchNum = db.BatchNum,
        BinCode = db.BinCode,
        Rfid = db.Rfid,
        Quantity = db.Quantity,
        // ----- end of shared data

        // ----- Audit
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser,
        // ----- end of audit

        // ----- Resource

        PersonId = db.PersonId,
        UserId = db.UserId,
        StationId = db.StationId,

        // ----- end of resource

        // ----- Other fields

        Lifetime = db.Lifetime,
        LinkType = db.LinkType,
        LinkDocEntry = db.LinkDocEntry,
        LinkLineNum = db.LinkLineNum,
        SetQuantity = db.SetQuantity,
        SupplierBatch = db.SupplierBatch,
        LinkLineNum2 = db.LinkLineNum2,
        Version = db.Version,
        DistNumber = db.DistNumber,
        SysNumber = db.SysNumber,
        CreatedBy = db.CreatedBy,
        InternalKey = db.InternalKey,
        ExternalKey = db.ExternalKey,
        InvLockLevel = db.InvLockLevel,
        Price = db.Price,
        QuantityPicked = db.QuantityPicked,
        QuantityOrigReserved = db.QuantityOrigReserved

        // ----- end of other fields
    };
}
