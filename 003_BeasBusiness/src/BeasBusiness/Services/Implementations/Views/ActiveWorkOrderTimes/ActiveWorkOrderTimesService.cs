/*
 * Exposes work-order time stamps as a read-only query enriched with operator, resource, routing,
 * position and header data; it also counts distinct operators and deletes a stamp together with
 * its receipt. Get returns an unexecuted IQueryable, so any filtering or paging the caller adds is
 * translated into the same database query. DeleteAsync loads tracked entities, marks them removed
 * and writes them in one save on the injected context.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Views.ActiveWorkOrderTime;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.ActiveWorkOrderTimes;

public class ActiveWorkOrderTimesService : IActiveWorkOrderTimesRepository
{
    private readonly BeasDbContext beasContext;

    public ActiveWorkOrderTimesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// The open time stamps (bookings) with the operator's names, the resource, the operation and the
    /// work order position and header they book on; read-only.
    /// </summary>
    public IQueryable<ActiveWorkOrderTimeDto> Get()
    {
        // Each join is a group join followed by DefaultIfEmpty, which makes it a left outer join.
        // A stamp whose operator, resource, routing row, position or header is missing still
        // appears, with those fields null. The int? casts make the anonymous key types on both
        // sides identical, which composite-key equality requires. The routing match uses DocEntry,
        // LineNumber and PosId, while the position match uses only DocEntry and LineNumber.
        return from stamp in beasContext.WorkOrderTimeStamps.AsNoTracking()
               join person in beasContext.Personnel.AsNoTracking() on stamp.PersonnelId equals person.PersId into persons
               from person in persons.DefaultIfEmpty()
               join resource in beasContext.Resources.AsNoTracking() on stamp.ResourceId equals resource.Code into resources
               from resource in resources.DefaultIfEmpty()
               join operation in beasContext.WorkOrderRoutings.AsNoTracking()
                   on new { DocEntry = stamp.DocEntry, LineNumber = stamp.LineNumber, PosId = stamp.PosId }
                   equals new { DocEntry = (int?)operation.DocEntry, LineNumber = (int?)operation.LineNumber, PosId = (int?)operation.PosId } into operations
               from operation in operations.DefaultIfEmpty()
               join position in beasContext.WorkOrdersPositions.AsNoTracking()
                   on new { DocEntry = stamp.DocEntry, LineNumber = stamp.LineNumber }
                   equals new { DocEntry = (int?)position.DocEntry, LineNumber = (int?)position.LineNumber } into positions
               from position in positions.DefaultIfEmpty()
               join header in beasContext.WorkOrders.AsNoTracking() on stamp.DocEntry equals header.DocEntry into headers
               from header in headers.DefaultIfEmpty()
               select new ActiveWorkOrderTimeDto
               {
                   // The null checks on person, resource, operation, position and header keep the
                   // projection valid when a left join finds no match; the joined fields then come
                   // through as null. The query applies no ordering.
                   BookingId = stamp.BookingId,
                   PersonnelId = stamp.PersonnelId,
                   PersonnelName1 = person != null ? person.Name1 : null,
                   PersonnelName2 = person != null ? person.Name2 : null,
                   PersonnelName3 = person != null ? person.Name3 : null,
                   PersonnelDisplayName = person != null ? person.DisplayName : null,
                   Remark = stamp.Remark,
                   DocEntry = stamp.DocEntry,
                   LineNumber = stamp.LineNumber,
                   PosId = stamp.PosId,
                   ResourceId = stamp.ResourceId,
                   ResourceDescription = resource != null ? resource.Description : null,
                   OperationDescription = operation != null ? operation.Description : null,
                   OperationColorId = operation != null ? operation.ColorId : null,
                   OperationBitmapName = operation != null ? operation.BitmapName : null,
                   OperationPositionText = operation != null ? operation.PositionText : null,
                   CreatedTimestamp = stamp.CreatedTimestamp,
                   CreatedUser = stamp.CreatedUser,
                   ModifiedTimestamp = stamp.ModifiedTimestamp,
                   ModifiedUser = stamp.ModifiedUser,
                   TimeTypeId = stamp.TimeTypeId,
                   BatchNumber = stamp.BatchNumber,
                   Barcode = stamp.Barcode,
                   Type = stamp.Type,
                   ItemCode = position != null ? position.ItemCode : null,
                   ItemName = position != null ? position.ItemName : null,
                   WorkOrderType = header != null ? header.Type : null,
                   SalesOrder = header != null ? header.SalesOrder : null,
                   OrderDate = header != null ? header.OrderDate : null,
                   DeliveryDate = header != null ? header.DeliveryDate : null,
                   CustomerName = header != null ? header.CustomerName : null,
                   QuantityConsumption = position != null ? position.QuantityConsumption : null,
                   UnitOfMeasure = position != null ? position.UnitOfMeasureCode : null,
                   AdditionalText = position != null ? position.AdditionalText : null,
                   DrawingNumber = position != null ? position.DrawingNumber : null,
                   Version = position != null ? position.Version : null,
                   Project = position != null ? position.Project : null,
                   ShortVariant = position != null ? position.ShortVariant : null,
                   VariantRoutingIndex = position != null ? position.VariantRoutingIndex : null,
                   QuantityGoodRm = stamp.QuantityGoodRm,
                   QuantityBadRm = stamp.QuantityBadRm,
                   WkzPosId = stamp.WkzPosId,
                   Pos2Id = stamp.Pos2Id,
                   BranchId = stamp.BranchId,
                   BranchName = stamp.BranchName,
                   Din = position != null ? position.Din : null,
                   RawMaterialId = position != null ? position.RawMaterialId : null,
                   MatchCode = position != null ? position.MatchCode : null,
                   GroupCode = position != null ? position.GroupCode : null
               };
    }

    /// <summary>
    /// Returns the number of distinct operators among all stamps, computed in the database.
    /// Example: stamps with PersonnelId A, A, B and null give 2, because nulls are excluded and
    /// duplicates collapse.
    /// </summary>
    public Task<int> GetDistinctOperatorsCountAsync()
    {
        return beasContext.WorkOrderTimeStamps.AsNoTracking()
            .Where(s => s.PersonnelId != null)
            .Select(s => s.PersonnelId!)
            .Distinct()
            .CountAsync();
    }

    /// <summary>
    /// Removes one booking by its id. It throws EntityNotFoundException when no stamp matches, and
    /// it also removes a receipt whose ReceiptId equals the same id.
    /// </summary>
    public async Task DeleteAsync(double bookingId)
    {
        // Loaded without AsNoTracking, so the context tracks the entity and Remove can delete it
        // on save.
        var stamp = await beasContext.WorkOrderTimeStamps.FirstOrDefaultAsync(x => x.BookingId == bookingId);
        if (stamp == null)
            throw new EntityNotFoundException("TIME_RECEIPT", [bookingId]);

        // The receipt is optional; a stamp with no matching receipt is deleted on its own.
        var receipt = await beasContext.WorkOrderTimeReceipts.FirstOrDefaultAsync(x => x.ReceiptId == bookingId);

        beasContext.WorkOrderTimeStamps.Remove(stamp);
        if (receipt != null)
            beasContext.WorkOrderTimeReceipts.Remove(receipt);

        // Both removals are written in a single SaveChangesAsync call, so nothing reaches the
        // database before this point. If the lookup throws, nothing is removed.
        await beasContext.SaveChangesAsync();
    }
}
