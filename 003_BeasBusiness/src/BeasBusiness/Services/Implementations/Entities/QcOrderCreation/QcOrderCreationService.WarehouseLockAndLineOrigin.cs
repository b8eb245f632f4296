/*
 * Reads a warehouse's lock flag and resolves the origin of an inventory document line for QC order
 * creation. Purchase receipts take the line's partner code. Work order receipts with a positive
 * work order id read the matching position joined to its work order, preferring position-level
 * project fields. Any other line gets an empty origin that keeps its own project.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation;

public partial class QcOrderCreationService : IQcOrderCreationRepository
{
    public async Task<string> GetWarehouseBeasLockedAsync(string whsCode)
    {
        var w = await beasContext.Warehouses
            .AsNoTracking()
            .Where(w => w.WhsCode == whsCode)
            .Select(w => new WarehouseLock(w.BeasLocked))
            .FirstOrDefaultAsync();
        // A missing warehouse yields an empty string.
        return (w?.BeasLocked ?? "").Trim().ToUpper();
    }

    private async Task<DocumentLineOrigin> GetDocumentLineOriginAsync(string orderType, BeasBusiness.Models.QcOrder.QcOrderCreation.QcOrderInventoryDocumentLine line)
    {
        if (orderType == PurchaseReceiptOrderType)
        {
            return new DocumentLineOrigin((line.CardCode ?? "").Trim(), line.ProjectCode, null, 0, 0, 0, "");
        }

        // The pattern is true for a null id as well as for zero or negative ones.
        if (orderType != WorkOrderReceiptOrderType || line.WorkOrderId is not > 0)
        {
            return new DocumentLineOrigin("", line.ProjectCode, null, 0, 0, 0, "");
        }

        var workOrderId = line.WorkOrderId.Value;
        var positionId = line.WorkOrderPositionId ?? 0;
        var bomLineId = line.BomLineId ?? 0;

        var data = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == workOrderId && p.LineNumber == positionId)
            .Join(beasContext.WorkOrders.AsNoTracking(), p => p.DocEntry, w => w.DocEntry, (p, w) => new WorkOrderQcFields(
                w.CustomerId,
                p.Project ?? w.Project,
                p.ProjectTaskUid ?? w.Prjuid,
                p.QcInspectionPlanId))
            .FirstOrDefaultAsync();

        // The plan applies only to lines without a BOM line, so a bomLineId of 5 yields an empty
        // plan.
        var qcInspectionPlanId = bomLineId == 0
            ? (data?.QcInspectionPlanId ?? "").Trim()
            : "";

        // With no matching position, the customer is empty and the project falls back to the
        // line's.
        return new DocumentLineOrigin(
            (data?.CustomerId ?? "").Trim(),
            data?.Project ?? line.ProjectCode,
            data?.ProjectUid,
            workOrderId,
            positionId,
            bomLineId,
            qcInspectionPlanId);
    }
}
