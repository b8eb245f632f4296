/*
 * Works out scrap allowances for material issue and runs a non-destructive close check for a work
 * order position, both reading through the shared beasContext without tracking.
 * CalculateCutOffQuantityAsync reads the item's own scrap factor and, when the item names a scrap
 * table, the row whose range covers the quantity. CanCloseAsync confirms the position exists,
 * reads the company setup for sub-assembly closing and collects open sub-assemblies. It then
 * decides CanClose and, under OfferToClose, which open sub-assemblies already have time stamps.
 */
using System.Linq.Expressions;
using BeasBusiness.Models;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    /// <summary>
    /// EF-Core (SAP HANA) implementation of <see cref="IWorkOrderPositionsRepository"/>.
    /// See class + member XML docs for the full contract.
    /// </summary>
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Computes the recommended material issue quantity for a produced quantity by
        /// applying the item's scrap factor and, when the item belongs to a scrap table,
        /// the matching values found in that table (quantity range / percentage).
        /// </summary>
        public async Task<decimal> CalculateCutOffQuantityAsync(string itemCode, decimal quantity, CancellationToken ct = default)
        {
            // A null code becomes empty, so null, empty and whitespace-only codes all fail the
            // same length check.
            var code = (itemCode ?? string.Empty).Trim();
            if (code.Length == 0)
                throw new ArgumentException("itemCode is required.");
            if (quantity <= 0)
                throw new ArgumentException("Quantity must be greater than zero.");

            var item = await beasContext.Items.AsNoTracking()
                                              .Where(i => i.ItemCode == code)
                                              .Select(i => new { i.ScrapTableCode, Scrap = i.Scrap * 1m })
                                              .FirstOrDefaultAsync(ct)
                       ?? throw new EntityNotFoundException("ITEM", code);

            // An item without a scrap factor contributes nothing rather than failing the sum
            // below.
            var scrap = item.Scrap ?? 0m;
            decimal scrapQuantity = 0m, scrapPercent = 0m;

            var scrapTable = (item.ScrapTableCode ?? string.Empty).Trim();
            if (scrapTable.Length > 0)
            {
                // From is compared against a double copy of quantity, while To is compared with
                // the decimal directly.
                var probe = (double)quantity;
                var values = await beasContext.ScrapTableValues
                                              .AsNoTracking()
                                              .Where(v => v.ScrapTableCode == scrapTable
                                                          && v.From <= probe
                                                          && v.To   >= quantity)
                                              .Select(v => new { v.Quantity, v.Percent })
                                              .FirstOrDefaultAsync(ct);
                if (values is not null)
                {
                    scrapQuantity = values.Quantity;
                    scrapPercent  = values.Percent;
                    // The item's own factor is dropped only when the matched row carries a
                    // positive amount. A matched row with both values zero keeps the item scrap.
                    if (scrapQuantity > 0m || scrapPercent > 0m)
                        scrap = 0m; // businessRule: Only one of "Scrap" Types
                }
            }

            // The result is the scrap allowance alone, without the produced quantity. Example:
            // quantity 200 with item scrap 5 and no table gives 200/100*5 = 10. With a table row
            // of 3 percent and 2 units, scrap is reset, giving 200/100*3 + 2 = 8.
            return quantity / 100m * scrap
                 + quantity / 100m * scrapPercent
                 + scrapQuantity;
        }

        /// <summary>
        /// Non-destructive check whether the work order position may be closed.
        /// The SubAssembly behaviour and the open sub-assemblies are returned for every
        /// company setting, so the caller can treat the listed messages according to the company setting.
        /// </summary>
        public async Task<WorkOrderPositionCloseCheckDto> CanCloseAsync(
            int docEntry, int lineNumber, CancellationToken ct = default)
        {
            await EnsureExistsAsync(docEntry, lineNumber);

            // The item code can come back null, and the trim below allows for that.
            var itemCode = await beasContext.WorkOrdersPositions.AsNoTracking()
                                                                .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
                                                                .Select(p => p.ItemCode)
                                                                .FirstOrDefaultAsync(ct);

            var setting = await ReadCompanySetupAsync(SubAssemblyCloseSetting, ct);
            var result = new WorkOrderPositionCloseCheckDto
            {
                DocEntry  = docEntry,
                LineNumber = lineNumber,
                CanClose  = true,
                SubAssemblyBehaviour = SubAssemblyBehaviourOf(setting)
            };

            result.ItemCode = itemCode?.Trim();

            result.OpenSubAssemblies = await CollectOpenSubAssembliesAsync(docEntry, lineNumber, ct);

            // With nothing open, CanClose stays true whatever the setting says.
            if (result.OpenSubAssemblies.Count == 0)
                return result;

            // The setting strings are compared case-sensitively. Any behaviour other than Block or
            // OfferToClose leaves CanClose true, with the open list returned for the caller.
            if (result.SubAssemblyBehaviour == "Block")
            {
                result.CanClose   = false;
                result.ReasonKey  = "WORK_ORDER_POSITIONS.CLOSE_BLOCKED_OPEN_SUBASSEMBLIES";
                return result;
            }

            if (result.SubAssemblyBehaviour == "OfferToClose")
            {
                // Despite the variable name, these are the distinct line numbers of time stamps
                // booked on this work order.
                var registeredDocEntries = await beasContext.WorkOrderTimeStamps.AsNoTracking()
                                                               .Where(s => s.DocEntry == docEntry && s.LineNumber != null)
                                                               .Select(s => s.LineNumber!.Value)
                                                               .Distinct()
                                                               .ToListAsync(ct);
                // Keeps the open sub-assemblies that appear among those stamped line numbers, in
                // their original order.
                result.SubAssembliesWithTimeReceipts = result.OpenSubAssemblies
                    .Where(registeredDocEntries.Contains)
                    .ToList();
            }

            return result;
        }
    }
}
