using BeasBusiness.Data;
using BeasBusiness.Models.QcBatchToVerify;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcBatchesToVerify;

/// <summary>
/// Lists the batches whose stock waits for quality control: batch stock that is not released
/// (OBTN status other than "0") or lies in a warehouse locked for QC ("W").
/// </summary>
public class QcBatchesToVerifyService : IQcBatchesToVerifyRepository
{
    private readonly BeasDbContext beasContext;

    public QcBatchesToVerifyService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    private const string ReleasedStatus = "0";
    private const string QcWarehouseLock = "W";
    private const string ClosedFlag = "J";

    /// <summary>
    /// One row per batch stock and open QC order of that batch (QcOrderGeneration 0), or one
    /// preview row (QcOrderGeneration 1) where no open order exists. Ok is 1 when a preview row's
    /// item has an inspection plan assigned, so an order can be created for it.
    /// </summary>
    public IQueryable<QcBatchToVerifyDto> Get() =>
        from stock in beasContext.BatchNumberWarehouses.AsNoTracking()
        where stock.Quantity > 0
        join batch in beasContext.BatchNumbers.AsNoTracking()
            on new { stock.ItemCode, SysNumber = (int?)stock.SysNumber } equals new { batch.ItemCode, batch.SysNumber }
        join item in beasContext.Items.AsNoTracking() on batch.ItemCode equals item.ItemCode
        let warehouse = beasContext.Warehouses.FirstOrDefault(w => w.WhsCode == stock.WhsCode)
        where (batch.Status ?? ReleasedStatus) != ReleasedStatus
              || (warehouse != null && warehouse.BeasLocked == QcWarehouseLock)
        let planned = beasContext.QcReferences.Any(r => r.ItemCode == batch.ItemCode && r.InspectionPlanId != null)
        from order in beasContext.QcOrders.AsNoTracking()
            .Where(o => o.ItemCode == batch.ItemCode && o.BatchNumber == batch.DistNumber && (o.ClosedFlag ?? "") != ClosedFlag)
            .DefaultIfEmpty()
        select new QcBatchToVerifyDto
        {
            QcOrderGeneration = order == null ? 1 : 0,
            ItemCode = batch.ItemCode ?? "",
            DistNumber = batch.DistNumber ?? "",
            ItemName = item.ItemName,
            InventoryUoM = item.InventoryUoMCode,
            DrawingNumber = item.DrawingNumber,
            WhsCode = stock.WhsCode ?? "",
            AbsEntry = batch.AbsEntry,
            MnfSerial = batch.MnfSerial,
            LotNumber = batch.LotNumber,
            ExpDate = batch.ExpDate,
            MnfDate = batch.MnfDate,
            InDate = batch.InDate,
            Location = batch.Location,
            Notes = batch.Notes,
            Quantity = stock.Quantity,
            QcOrderDocEntry = order == null ? null : order.DocEntry,
            QcDocumentNumber = order == null ? null : order.DocumentNumber,
            InspectionOrder = order == null ? null : order.InspectionOrder,
            QcChargeId = order == null ? null : order.ChargeId,
            QcNodeId = order == null ? null : order.NodeId,
            QcInfo = order == null ? null : order.Info,
            QcDescription = order == null ? null : order.Description,
            QcDrawingNumber = order == null ? null : order.DrawingNumber,
            PrintFlag = order == null ? null : order.PrintFlag,
            UDF1 = order == null ? null : order.UDF1,
            UDF2 = order == null ? null : order.UDF2,
            UDF3 = order == null ? null : order.UDF3,
            UDF4 = order == null ? null : order.UDF4,
            CorrectionFactor = order == null ? null : order.CorrectionFactor,
            QcOrderExists = order == null ? 0 : 1,
            QcPlan = planned ? 1 : 0,
            Ok = order == null && planned ? 1 : 0,
            QcOrderKey = order == null ? "" : order.ChargeId,
            QcOrderNodeId = order == null ? "" : order.NodeId,
        };
}
