/*
 * Exposes warehouse reservations as read-only DTOs, enriched with stock and lock status. Get
 * builds an untracked query that the caller can keep filtering before it runs. For each
 * reservation it works out on-hand stock by batch, by serial or by warehouse, plus the batch
 * status and whether the bin is blocked. GetByKeyAsync loads a single reservation with its item
 * and converts it through the shared mapper.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.Reservation;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.BinLocation;

namespace BeasBusiness.Services.Implementations.Entities.Reservations;

/// <summary>
/// Read-only implementation of the reservations repository, backed by a single database context.
/// </summary>
public class ReservationsService : IReservationsRepository
{
    /// <summary>
    /// Flag en RemoveLocked que marca un item como suspendido/bloqueado en bodega o bin.
    /// </summary>
    private const string RemoveLockedFlag = "J";

    /// <summary>
    /// Shared by every query; neither method tracks the entities it reads.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public ReservationsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// OJO: el Quantity que trae esto es sobre el total de la cantidad reservada.
    /// Hay que ver cuanto queda pendiente.
    /// </summary>
    public IQueryable<ReservationDto> Get()
    {
        // The projection stays an expression, so the subqueries below run in the database only
        // when the caller enumerates the result.
        return beasContext.Reservations.AsNoTracking().Select(
            db => new ReservationDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                DocDate = db.DocDate,
                ReservationType = db.ReservationType,
                BaseType = db.BaseType,
                BaseDocEntry = db.BaseDocEntry,
                BaseLineNum = db.BaseLineNum,
                BaseLineNum2 = db.BaseLineNum2,
                ItemCode = db.ItemCode,
                ItemName = db.Item != null ? db.Item.ItemName : null,
                ItemUom = db.Item != null ? db.Item.InventoryUoMCode : null,
                WarehouseCode = db.WarehouseCode,
                BatchNum = db.BatchNum,
                BinCode = db.BinCode,
                Rfid = db.Rfid,
                Quantity = db.Quantity,
                OnHand = 
                    db.Item.ManageBatchNumbers == "Y" ?
                    beasContext.BatchNumberWarehouses
                        .Where(bq => bq.ItemCode == db.ItemCode && bq.WhsCode == db.WarehouseCode)
                        .Where(bq => beasContext.BatchNumbers.Any(
                            bn =>
                            bn.ItemCode == db.ItemCode &&
                            bn.DistNumber == db.BatchNum &&
                            bn.SysNumber == bq.SysNumber))
                        .Sum(bq => bq.Quantity)
                    :
                    db.Item.ManageSerialNumbers == "Y" ?
                    beasContext.SerialNumberWarehouses
                        .Where(sq => sq.ItemCode == db.ItemCode && sq.WhsCode == db.WarehouseCode)
                        .Where(sq => beasContext.SerialNumbers.Any(
                            sn =>
                            sn.ItemCode == db.ItemCode &&
                            sn.SysNumber.ToString() == db.BatchNum &&
                            sn.SysNumber == sq.SysNumber))
                        .Sum(sq => sq.Quantity)
                    :
                    beasContext.ItemWarehouses
                        .Where(iw => iw.ItemCode == db.ItemCode && iw.WhsCode == db.WarehouseCode)
                        .Sum(iw => iw.OnHand),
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
                BatchStatus = beasContext.BatchNumbers
                    .Where(bn =>
                        bn.ItemCode == db.ItemCode &&
                        bn.DistNumber == db.BatchNum)
                    .Max(bn => bn.Status),
                BinLocked = 
                beasContext.BeasBinLocations
                    .Where(bin =>
                        bin.WhsCode == db.WarehouseCode &&
                        bin.BinCode == db.BinCode)
                    .Any(bin => 
                        bin.RemoveLocked == RemoveLockedFlag || 
                        beasContext.BeasWarehouseAreas.Any(area=>
                            area.WhsCode == bin.WhsCode &&
                            area.AreaCode == bin.AreaCode &&
                        area.RemoveLocked == RemoveLockedFlag))
            });
    }

    /// <summary>
    /// Looks up a reservation by its composite key: document entry plus line number.
    /// </summary>
    public async Task<ReservationDto> GetByKeyAsync(int docEntry, int lineNumber)
    {
        // Item is included so the mapper can read item data from the loaded entity; the read is
        // untracked because nothing is saved afterwards.
        var reservation = await beasContext.Reservations
            .AsNoTracking()
            .Include(x => x.Item)
            .FirstOrDefaultAsync(x =>
            x.DocEntry == docEntry &&
            x.LineNumber == lineNumber);

        // Both key parts must match a row; otherwise the caller receives null rather than an
        // exception.
        if (reservation == null)
        {
            return null;
        }

        // The mapper is an expression, so it is compiled on every call and then applied in memory
        // to the single loaded entity.
        return ReservationMapper.FromDbToDto.Compile().Invoke(reservation);
    }
}
