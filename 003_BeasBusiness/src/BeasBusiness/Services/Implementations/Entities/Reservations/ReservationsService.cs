/*
 * Builds the read-only reservation query that turns each reservation row into a ReservationDto,
 * enriched with lookups into sales orders, items, batch and serial numbers, warehouse stock, work
 * order positions and materials, goods receipts and issues, and bin and area locks. The whole
 * projection is one expression that Entity Framework Core translates into SQL, so nothing runs
 * until the caller enumerates the returned IQueryable, and callers can still add filters or paging
 * that are applied in the database. AsNoTracking means the returned rows are not tracked for
 * saving.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Reservations
{
    public partial class ReservationsService : IReservationsRepository
    {
        /// <summary>
        /// Lookups use Max or Sum so that each yields one scalar per row; for example, a missing
        /// sales order makes BaseDocNum fall back to BaseDocEntry. OnHand is null for inflow
        /// reservations and otherwise picks batch stock, serial stock (BatchNum compared with
        /// SysNumber as text) or plain item stock. For a work order line, Requirement is 0 once its
        /// position or material is closed; otherwise it is material quantity plus receipts minus
        /// issues, so 10 + 2 − 5 gives 7. ReservedForEntry and ReservedTotal sum stock
        /// reservations, which include this row whenever it is itself a stock reservation.
        /// </summary>
        public IQueryable<ReservationDto> Get() =>
            beasContext.Reservations
                .AsNoTracking()
                .Select(db => new ReservationDto()
                {
                    DocEntry = db.DocEntry,
                    LineNumber = db.LineNumber,
                    DocDate = db.CreatedTimestamp != null ? db.CreatedTimestamp.Value.Date : db.DocDate != null ? db.DocDate.Value.Date : null,
                    ReservationType = db.ReservationType,
                    BaseType = db.BaseType != null ? db.BaseType.Trim() : null,
                    BaseDocEntry = db.BaseDocEntry,
                    BaseDocNum = db.BaseType == SalesOrderBaseType ?
                        beasContext.SalesOrders.Where(order => order.DocEntry == db.BaseDocEntry).Max(order => order.DocNum) ?? db.BaseDocEntry : db.BaseDocEntry,
                    BaseDocNumText = db.BaseType == SalesOrderBaseType ?
                        beasContext.SalesOrders.Where(order => order.DocEntry == db.BaseDocEntry).Max(order => order.DocNum.ToString()) ?? db.BaseDocEntry.ToString() : db.BaseDocEntry.ToString(),
                    BaseWorkOrderId = db.BaseType == WorkOrderBaseType ?  db.BaseDocEntry : null,
                    LinkWorkOrderId = db.LinkType == WorkOrderBaseType ? db.LinkDocEntry : null,
                    BaseLineNum = db.BaseLineNum,
                    BaseLineNum2 = db.BaseLineNum2,
                    ItemCode = db.ItemCode,
                    WarehouseCode = db.WarehouseCode,
                    BatchNum = db.BatchNum,
                    BatchNumber = db.Item != null && db.Item.ManageSerialNumbers == YesFlag ? beasContext.SerialNumbers.Where(sn => sn.ItemCode == db.ItemCode && sn.SysNumber.ToString() == db.BatchNum).Max(sn => sn.DistNumber) ?? db.DistNumber : db.DistNumber ?? db.BatchNum,
                    BinCode = db.BinCode,
                    Rfid = db.Rfid,
                    Quantity = db.Quantity,
                    ReservedQuantity = db.ReservationType == ReservationTypeInflow ? null : db.Quantity,
                    CreatedTimestamp = db.CreatedTimestamp,
                    CreatedUser = db.CreatedUser,
                    ModifiedTimestamp = db.ModifiedTimestamp,
                    ModifiedUser = db.ModifiedUser,
                    PersonId = db.PersonId,
                    UserId = db.UserId,
                    StationId = db.StationId,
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
                    QuantityOrigReserved = db.QuantityOrigReserved,
                    ItemName = db.Item != null ? db.Item.ItemName : null,
                    ItemUom = db.Item != null ? db.Item.InventoryUoMCode : null,
                    ItemMatchCode = db.Item != null ? db.Item.MatchCode : null,
                    ItemRawMaterial = db.Item != null ? db.Item.RawMaterialCode : null,
                    ItemDrawingNumber = db.Item != null ? db.Item.DrawingNumber : null,
                    ItemDinStandard = db.Item != null ? db.Item.DinStandard : null,
                    OnHand =
                        db.ReservationType == ReservationTypeInflow ? null :
                        db.Item!.ManageBatchNumbers == YesFlag ?
                            beasContext.BatchNumberWarehouses.Where(bq => bq.ItemCode == db.ItemCode && bq.WhsCode == db.WarehouseCode && beasContext.BatchNumbers.Any(bn => bn.ItemCode == db.ItemCode && bn.DistNumber == db.BatchNum && bn.SysNumber == bq.SysNumber)).Sum(bq => bq.Quantity) :
                        db.Item!.ManageSerialNumbers == YesFlag ?
                            beasContext.SerialNumberWarehouses.Where(sq => sq.ItemCode == db.ItemCode && sq.WhsCode == db.WarehouseCode && beasContext.SerialNumbers.Any(sn => sn.ItemCode == db.ItemCode && sn.SysNumber.ToString() == db.BatchNum && sn.SysNumber == sq.SysNumber)).Sum(sq => sq.Quantity) :

                        beasContext.ItemWarehouses.Where(iw => iw.ItemCode == db.ItemCode && iw.WhsCode == db.WarehouseCode ).Sum(iw => iw.OnHand),
                    Requirement = db.BaseType == SalesOrderBaseType ?
                                    beasContext.SalesOrderLines.Where(line => line.DocEntry == db.BaseDocEntry && line.LineNum == db.BaseLineNum2).Sum(line => line.OpenQuantity * (line.NumPerMsr ?? 1M)) :
                                    db.BaseType == WorkOrderBaseType ? 
                                        // Closed positions or closed material lines have no requirement left
                                        (beasContext.WorkOrdersPositions.Any(position => position.DocEntry == db.BaseDocEntry && position.LineNumber == db.BaseLineNum && position.Closed)
                                            || beasContext.WorkOrderMaterials.Any(material => material.DocEntry == db.BaseDocEntry && material.LineNumber == db.BaseLineNum && material.BomLineId == db.BaseLineNum2 && material.Closed)) ? 0 :
                                            ((beasContext.WorkOrderMaterials.Where(material => material.DocEntry == db.BaseDocEntry && material.LineNumber == db.BaseLineNum && material.BomLineId == db.BaseLineNum2).Sum(material => material.TotalQuantityWarehouseUnit) 
                                            + beasContext.GoodsReceiptLines.Where(receipt => receipt.WoId == db.BaseDocEntry && receipt.WoPosId == db.BaseLineNum && receipt.WoOperationId == db.BaseLineNum2).Sum(receipt => receipt.Quantity)) 
                                            - beasContext.GoodsIssueLines.Where(issue => issue.WoId == db.BaseDocEntry && issue.WoPosId == db.BaseLineNum && issue.WoOperationId == db.BaseLineNum2).Sum(issue => issue.Quantity))
                                             : db.InvLockLevel == DetailLockLevel ? db.Quantity :
                                             0,
                    ReservedForEntry =
                       db.ReservationType == ReservationTypeInflow ? null :
                    // Total Quantity of stock reservations with the same ItemCode and base document line
                       beasContext.Reservations.Where(other =>
                            other.ReservationType == ReservationTypeStock &&
                            other.ItemCode == db.ItemCode &&
                            other.BaseType == db.BaseType &&
                            other.BaseDocEntry == db.BaseDocEntry &&
                            other.BaseLineNum == db.BaseLineNum &&
                            other.BaseLineNum2 == db.BaseLineNum2
                        ).Sum(other => other.Quantity),
                    ReservedTotal =
                       db.ReservationType == ReservationTypeInflow ? null :
                    // Total Quantity of stock reservations with the same ItemCode, WarehouseCode and BatchNum
                       beasContext.Reservations.Where(other =>
                            other.ReservationType == ReservationTypeStock &&
                            other.ItemCode == db.ItemCode &&
                            other.WarehouseCode == db.WarehouseCode &&
                            other.BatchNum == db.BatchNum
                        ).Sum(other => other.Quantity),
                    BatchStatus = beasContext.BatchNumbers.Where(bn => bn.ItemCode == db.ItemCode && bn.DistNumber == db.BatchNum)
                    .Max(bn => bn.Status),
                    BinLocked = beasContext.BeasBinLocations.Where(bin => bin.WhsCode == db.WarehouseCode && bin.BinCode == db.BinCode)
                                .Any(bin => bin.RemoveLocked == RemoveLockedFlag ||
                                 beasContext.BeasWarehouseAreas
                                   .Where(area => area.WhsCode == bin.WhsCode && area.AreaCode == bin.AreaCode)
                                   .Any(area => area.RemoveLocked == RemoveLockedFlag)),

                });
    }
}
