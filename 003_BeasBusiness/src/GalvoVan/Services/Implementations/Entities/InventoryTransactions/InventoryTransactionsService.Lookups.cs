/*
 * Runs read-only queries to find the system number and version of an existing batch or serial for
 * an item, and the trimmed item code of a work-order position or of one of its material lines. For
 * the item-code lookups, null means no row matched.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions
{
    public partial class InventoryTransactionsService : IInventoryTransactionsRepository
    {
        private async Task<ExistingBatch?> FindExistingBatchAsync(ResolvedItem item, string number, CancellationToken ct)
        {
            // Items that are not batch-managed are looked up in the serial-number table instead,
            // matched on the same item code and distribution number.
            if (item.BatchManaged)
            {
                return await beasContext.BatchNumbers.AsNoTracking()
                    .Where(b => b.ItemCode == item.ItemCode && b.DistNumber == number)
                    .Select(b => new ExistingBatch(b.SysNumber, b.Version))
                    .FirstOrDefaultAsync(ct);
            }

            return await beasContext.SerialNumbers.AsNoTracking()
                .Where(s => s.ItemCode == item.ItemCode && s.DistNumber == number)
                .Select(s => new ExistingBatch(s.SysNumber, s.Version))
                .FirstOrDefaultAsync(ct);
        }

        private async Task<string?> ResolveOriginItemCodeAsync(int workOrderId, int positionId, int bomLineId, CancellationToken ct)
        {
            // A bomLineId of zero selects the position's own item rather than one of its material
            // lines.
            if (bomLineId == 0)
            {
                var positionItemCode = await beasContext.WorkOrdersPositions.AsNoTracking()
                    .Where(p => p.DocEntry == workOrderId && p.LineNumber == positionId)
                    .Select(p => p.ItemCode ?? "")
                    .FirstOrDefaultAsync(ct);
                // Because the projection maps a null ItemCode to "", a matched row with no code
                // returns an empty string, while null means no position matched.
                return positionItemCode?.Trim();
            }

            // A material line is identified by work order, position and BOM line together.
            var materialItemCode = await beasContext.WorkOrderMaterials.AsNoTracking()
                .Where(m => m.DocEntry == workOrderId && m.LineNumber == positionId && m.BomLineId == bomLineId)
                .Select(m => m.ItemCode ?? "")
                .FirstOrDefaultAsync(ct);

            return materialItemCode?.Trim();
        }
    }
}
