/*
 * Fills a work order material line from item master data, works out an item's free stock, and
 * computes scrap for a quantity. ApplyItemDataAsync copies units, version, names and codes onto
 * the line, then layers in item version and material master descriptions. It loads density and
 * material group surcharges through RememberAsync under prefixed string keys, so repeated lookups
 * for the same raw material or group reuse one result. FreeStockAsync and ScrapQuantityAsync only
 * read, using untracked queries, and ScrapQuantityAsync caches each scrap table's rows the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders.Explosion
{
    internal sealed partial class PositionExploder
    {
        /// <summary>
        /// Returns the version it resolved so the caller can reuse it. For name and drawing number,
        /// later steps win: existing line values, then the item version's non-empty values, then
        /// the material master when UseOwnDescription is 1.
        /// </summary>
        private async Task<string> ApplyItemDataAsync(
          ItemDB item,
          WorkOrderMaterialDB line,
          ItemMaterialDB master,
          bool densityFromItem,
          CancellationToken ct)
        {
            string str = item.ItemCode.Trim();
            line.Form = "Q";
            line.ConsumptionUnit = (item.ProductionUoM ?? item.InventoryUoMCode)?.Trim();
            line.WarehouseUnit = item.InventoryUoMCode?.Trim();
            line.PlanningMethod = PositionExploder.DispositionOf(item);
            // The master's version takes precedence. Example: an empty master version with a null
            // item version code gives "", which is still passed to ItemVersionAsync.
            string version = string.IsNullOrEmpty(master.Version) ? item.IVersionCode ?? string.Empty : master.Version;
            line.Version = version;
            if (string.IsNullOrEmpty(line.ItemName))
                line.ItemName = item.ItemName;
            if (string.IsNullOrEmpty(line.DrawingNumber))
                line.DrawingNumber = item.DrawingNumber ?? string.Empty;
            ItemVersionDB itemVersionDb = await this.ItemVersionAsync(str, version, ct);
            if (itemVersionDb != null)
            {
                if (!string.IsNullOrEmpty(itemVersionDb.Description))
                    line.ItemName = PositionExploder.Left(itemVersionDb.Description, 100);
                if (!string.IsNullOrEmpty(itemVersionDb.DrawingNumber))
                    line.DrawingNumber = itemVersionDb.DrawingNumber;
            }
            if (master.UseOwnDescription.GetValueOrDefault() == 1)
            {
                // This overwrites even with an empty or null master description or drawing number.
                line.ItemName = PositionExploder.Left(master.MaterialDescription, 100);
                line.DrawingNumber = master.DrawingNumber;
            }
            line.DinStandard = item.DinStandard ?? string.Empty;
            line.RawMaterialId = item.RawMaterialCode ?? string.Empty;
            line.MatchCode = item.MatchCode ?? string.Empty;
            line.Group = item.MaterialGroupCode ?? string.Empty;
            // A null specific gravity or a failed lookup both end up as a density of 0.
            if (densityFromItem)
            {
                line.Density = item.SpecificGravity.GetValueOrDefault();
            }
            else
            {
                string rawMaterialValue = item.RawMaterialCode ?? string.Empty;
                // The "density:" prefix keeps these cache entries apart from the material group
                // and scrap table entries.
                decimal? density = await this.RememberAsync<decimal?>("density:" + rawMaterialValue, () => this.LookupDensityAsync(rawMaterialValue, ct));
                line.Density = density.GetValueOrDefault();
            }
            string groupLocal = item.MaterialGroupCode ?? string.Empty;
            var surcharges = await this.RememberAsync<(decimal? full, decimal? marginal)>("materialgroup:" + groupLocal, async () =>
            {
                var grp = await this.beasContext.MaterialGroups
                    .AsNoTracking()
                    .FirstOrDefaultAsync(g => g.Code == groupLocal, ct);
                // A missing group is cached as (null, null), so both surcharges become 0.
                if (grp == null) return (null, null);

                return (grp.FullCostsSurchargePercent, grp.MarginalCostsSurchargePercent);
            });
            line.FullCostSurcharge = surcharges.full.GetValueOrDefault();
            line.MarginalCostSurcharge = surcharges.marginal.GetValueOrDefault();
            return version;
        }

        /// <summary>
        /// Free stock is on-hand quantity in usable warehouses minus matching stock reservations,
        /// never below zero.
        /// </summary>
        private async Task<decimal> FreeStockAsync(
          string itemCode,
          string? version,
          CancellationToken ct)
        {
            // A warehouse is usable only if it is not locked, not drop ship, and its BeasLocked
            // flag is not Y, J or E.
            var warehouses = await this.beasContext.Warehouses
                .AsNoTracking()
                .Where(w => w.Locked == "N" && w.DropShip == "N")
                .Select(w => new { w.WhsCode, w.BeasLocked })
                .ToListAsync(ct);
            List<string> usable = warehouses
                .Where(w =>
                {
                    string beasLocked = w.BeasLocked;
                    return beasLocked != "Y" && beasLocked != "J" && beasLocked != "E";
                })
                .Select(w => w.WhsCode)
                .ToList();

            var stock = await this.beasContext.ItemWarehouses
                .AsNoTracking()
                .Where(w => w.ItemCode == itemCode && w.Locked != null && w.Locked != "Y")
                .Select(w => new { w.WhsCode, w.OnHand })
                .ToListAsync(ct);
            decimal onHand = stock
                .Where(w => usable.Contains(w.WhsCode))
                .Sum(w => w.OnHand ?? 0M);

            var reservations = await this.beasContext.Reservations
                .AsNoTracking()
                .Where(r => r.ReservationType == "S" && r.ItemCode == itemCode)
                .Select(r => new { r.Version, r.Quantity })
                .ToListAsync(ct);
            decimal reserved = reservations
                .Where(r => string.IsNullOrEmpty(version) || r.Version == version)
                .Sum(r => r.Quantity ?? 0M);

            // Example: on hand 10 and reserved 15 gives 0, not -5.
            return Math.Max(0M, onHand - reserved);
        }

        private async Task<decimal> ScrapQuantityAsync(
          string scrapTable,
          decimal quantity,
          decimal itemScrapPercent,
          CancellationToken ct)
        {
            decimal fixedScrap = 0M;
            decimal percentScrap = 0M;
            if (!string.IsNullOrEmpty(scrapTable))
            {
                List<ScrapTableValueDB> values = await this.RememberAsync<List<ScrapTableValueDB>>("scraptable:" + scrapTable, () => this.beasContext.ScrapTableValues.AsNoTracking().Where(s => s.ScrapTableCode == scrapTable).ToListAsync(ct));
                // Takes the row with the largest From that does not exceed the quantity. Example:
                // rows From 0 and 100 with quantity 150 pick the 100 row. If the quantity is below
                // every From, no row matches and the table adds no scrap.
                ScrapTableValueDB scrapTableValueDb = values
                    .OrderByDescending(e => e.From)
                    .FirstOrDefault(e => e.From <= (double)quantity);
                fixedScrap = scrapTableValueDb?.Quantity ?? 0M;
                percentScrap = scrapTableValueDb == null ? 0M : scrapTableValueDb.Percent;
                // Any fixed or percentage scrap from the table replaces the item's own scrap
                // percentage instead of adding to it.
                if (fixedScrap > 0M || percentScrap > 0M)
                    itemScrapPercent = 0M;
            }
            // Example: quantity 200 with a table row of 5 percent and fixed 3 gives 10 + 3 = 13.
            // Without a table, an item percentage of 2 gives 4.
            return quantity / 100M * itemScrapPercent + quantity / 100M * percentScrap + fixedScrap;
        }
    }
}
