/*
 * Lookups used while creating QC orders, each reading the database without change tracking. The
 * first gathers the parallel inspection plans that apply to a matched plan. The second decides
 * whether an item needs a batch or serial number to inspect, and requires one when it does. The
 * third loads a batch, its stock in one warehouse and the item's header fields, and throws before
 * any order is built when one of these is missing or the stock is empty.
 */
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation
{
    public partial class QcOrderCreationService : IQcOrderCreationRepository
    {
        /// <summary>
        /// Returns the full plan rows linked to the matched plan's item, in the order the link rows
        /// come back; an empty list means no parallel plans apply.
        /// </summary>
        async Task<List<QcInspectionPlanDB>> LoadParallelPlansAsync(InspectionPlanMatch plan, string cardCode)
        {
            // Local time is captured once, so every validity window is checked against the same
            // moment.
            var now = DateTime.Now;
            var ruleId = (plan.Reference?.RuleId ?? "").Trim();

            // Link rows match only when the date window contains now and the main customer is
            // blank. A blank card code or rule id acts as a wildcard, while a filled one must
            // equal the caller's trimmed value; for example, a rule id of "R1 " matches "R1".
            var subPlans = (await beasContext.QcInspectionPlanParallelPlans
                    .AsNoTracking()
                    .Where(s => s.ItemCode == plan.Plan.ItemCode
                             && s.CustomerId == ""
                             && (s.FromDate == null || s.FromDate <= now)
                             && (s.ToDate == null || s.ToDate >= now)
                             && ((s.CardCode ?? "").Trim() == "" || (s.CardCode ?? "").Trim() == cardCode)
                             && ((s.RuleId ?? "").Trim() == "" || (s.RuleId ?? "").Trim() == ruleId))
                    .Select(s => new { s.SubItemCode, s.SubCustomerId })
                    .ToListAsync())
                .Select(s => (s.SubItemCode, s.SubCustomerId))
                .ToList();

            var plans = new List<QcInspectionPlanDB>();
            // Each pair needs its own query. Pairs with no matching plan row are skipped without
            // an error.
            foreach (var (itemCode, customerId) in subPlans)
            {
                var parallel = await beasContext.QcInspectionPlans
                    .AsNoTracking()
                    .FirstOrDefaultAsync(p => p.ItemCode == itemCode && p.CustomerId == customerId);

                if (parallel != null)
                    plans.Add(parallel);
            }

            return plans;
        }

        async Task<string> ResolveRequestedNumberAsync(string itemCode, string requestedNumber)
        {
            // FirstAsync throws when the item code does not exist, so an unknown item never
            // reaches the checks below.
            var item = await beasContext.Items
                .AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => new ItemNumbering(
                    i.ManageSerialNumbers == Managed,
                    i.ManageBatchNumbers == Managed))
                .FirstAsync();

            // For an item managed by neither batch nor serial, any requested number is discarded.
            if (!item.Serial && !item.Batch)
                return "";

            var value = (requestedNumber ?? "").Trim();
            if (value == "")
                throw new ValidationException(item.Batch
                    ? "Item " + itemCode + " is managed by batches: enter the batch to inspect."
                    : "Item " + itemCode + " is managed by serial numbers: enter the serial number to inspect.");

            return value;
        }

        async Task<(BatchNumberDB batch, decimal stock, ItemHeaderFields item)>
            LoadBatchAndItemAsync(QcOrderFromBatchRequestDto request)
        {
            var batch = await beasContext.BatchNumbers
                .AsNoTracking()
                .FirstOrDefaultAsync(b => b.ItemCode == request.ItemCode && b.DistNumber == request.DistNumber)
                ?? throw new EntityNotFoundException("BATCH", request.ItemCode, request.DistNumber);

            var stockRecord = await beasContext.BatchNumberWarehouses
                .AsNoTracking()
                .FirstOrDefaultAsync(q => q.ItemCode == batch.ItemCode
                                       && q.SysNumber == batch.SysNumber
                                       && q.WhsCode == request.WhsCode)
                ?? throw new KeyNotFoundException($"Batch '{request.DistNumber}' has no stock record in warehouse '{request.WhsCode}'.");
            // A null quantity counts as zero, so it fails the same way as empty or negative stock.
            decimal stock = stockRecord.Quantity ?? 0m;
            if (stock <= 0)
                throw new InvalidOperationException($"Batch '{request.DistNumber}' has no stock in warehouse '{request.WhsCode}'.");

            var item = await beasContext.Items
                .AsNoTracking()
                .Where(i => i.ItemCode == request.ItemCode)
                .Select(i => new ItemHeaderFields(
                    i.ItemName,
                    i.InventoryUoMCode,
                    i.DrawingNumber,
                    i.IVersionCode))
                .FirstOrDefaultAsync()
                ?? throw new EntityNotFoundException("ITEM", request.ItemCode);

            return (batch, stock, item);
        }
    }
}
