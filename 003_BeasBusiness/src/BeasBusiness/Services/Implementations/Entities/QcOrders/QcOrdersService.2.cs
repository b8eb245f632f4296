/*
 * Holds the update paths of the QC order service: changing an order's detail fields and blocking
 * or releasing its batch. Both find the order by ChargeId, DocumentNumber and NodeId and throw
 * KeyNotFoundException when it is absent. The batch change goes through the SAP Service Layer,
 * using the AbsEntry of the matching OBTN row. Each method returns the order re-read through the
 * class's Get() query.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Others.Shared.Sap;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

/// <summary>
/// Service implementation for managing QC orders.
/// </summary>
public partial class QcOrdersService : IQcOrdersRepository
{
    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;

    public QcOrdersService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
    }

    public async Task<QcOrderDto> UpdateAsync(string chargeId, int documentNumber, string nodeId, QcOrderDto dto,
        string currentUser)
    {
        var dbEntity = await beasContext.QcOrders
            .FirstOrDefaultAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber &&
                                      x.NodeId == nodeId);
        if (dbEntity == null)
            throw new KeyNotFoundException(
                $"QC Order with ChargeId '{chargeId}', DocumentNumber '{documentNumber}' and NodeId '{nodeId}' not found.");

        // Detail-editable fields; plan-derived fields and status are left unchanged.
        dbEntity.QcInfo = dto.QcInfo;
        dbEntity.DrawingNumber = dto.DrawingNumber;
        dbEntity.BatchNumber = dto.BatchNumber;
        dbEntity.Project = dto.Project;
        dbEntity.InspectionOrder = dto.InspectionOrder;
        ApplyUdfs(dto, dbEntity);
        // Local time, as in the attachment service.
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        // After the save, the result comes from Get() so it has the same shape as other reads;
        // FirstAsync is expected to succeed because the row was just found.
        return await Get()
            .FirstAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);
    }

    /// <summary>
    /// Projects UDF1..UDF15 from the DTO onto the DB entity.
    /// </summary>
    private static void ApplyUdfs(QcOrderDto dto, QcOrderDB dbEntity)
    {
        // Each value is copied as given, so a UDF left empty in the DTO overwrites the stored
        // value.
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.UDF5 = dto.UDF5;
        dbEntity.UDF6 = dto.UDF6;
        dbEntity.UDF7 = dto.UDF7;
        dbEntity.UDF8 = dto.UDF8;
        dbEntity.UDF9 = dto.UDF9;
        dbEntity.UDF10 = dto.UDF10;
        dbEntity.UDF11 = dto.UDF11;
        dbEntity.UDF12 = dto.UDF12;
        dbEntity.UDF13 = dto.UDF13;
        dbEntity.UDF14 = dto.UDF14;
        dbEntity.UDF15 = dto.UDF15;
    }

    public async Task<QcOrderDto> SetBatchBlockedAsync(string chargeId, int documentNumber, string nodeId, bool blocked)
    {
        // The order is only read here; the change goes to SAP, not to this row.
        var entity = await beasContext.QcOrders.AsNoTracking()
            .FirstOrDefaultAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);
        if (entity == null)
            throw new KeyNotFoundException(
                $"QC Order with ChargeId '{chargeId}', DocumentNumber '{documentNumber}' and NodeId '{nodeId}' not found.");

        // Both item code and batch number must be present to find the batch row.
        if (string.IsNullOrEmpty(entity.ItemCode) || string.IsNullOrEmpty(entity.BatchNumber))
            throw new InvalidOperationException("This order has no item/batch number to block or release.");

        // Trailing spaces are trimmed before the values are compared with OBTN columns.
        var itemCode = entity.ItemCode.TrimEnd();
        var batchNumber = entity.BatchNumber.TrimEnd();

        // AbsEntry is compared with null below, so no matching batch yields null and a clear error
        // instead of a SAP call.
        var absEntry = await beasContext.BatchNumbers
            .Where(b => b.ItemCode == itemCode && b.DistNumber == batchNumber)
            .Select(b => b.AbsEntry)
            .FirstOrDefaultAsync();
        if (absEntry == null)
            throw new InvalidOperationException(
                $"Batch '{batchNumber}' for item '{itemCode}' is not registered in SAP (no matching OBTN row).");

        // For blocked true and an AbsEntry of 42, this sends a PATCH to BatchNumberDetails(42)
        // with Status "bdsStatus_Locked"; false sends "bdsStatus_Released".
        var status = blocked ? "bdsStatus_Locked" : "bdsStatus_Released";
        await sapClient.PatchAsync($"BatchNumberDetails({absEntry})", new { Status = status });

        // The order row itself is unchanged, so this re-read returns it as Get() projects it after
        // the SAP call.
        return await Get()
            .FirstAsync(x => x.ChargeId == chargeId && x.DocumentNumber == documentNumber && x.NodeId == nodeId);
    }
}
