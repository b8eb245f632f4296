/*
 * Turns a bill-of-material line whose item is itself produced into one or more sub-assembly work
 * order positions. Demand is split into lots, and on regeneration each lot reuses the matching
 * position from the earlier run. Every position gets a release check and version settings, then
 * ExplodeBomAsync explodes its own bill of material through a child Level. The run object carries
 * the shared state: line numbers, group counter, new positions, parameters and notices. Further
 * helpers resolve BOM and routing codes, test date, variant and version validity, and cache item,
 * type and parameter lookups.
 */
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders.Explosion
{
    internal sealed partial class PositionExploder
    {
        /// <summary>
        /// Converts the line's consumption into a stock-unit total and creates one position per
        /// lot, exploding each lot's sub-tree depth-first before the next lot. That order means
        /// line numbers taken from run.LastLineNumber interleave with those of the child levels.
        /// </summary>
        private async Task CreateSubAssembliesAsync(Run run, Level level, WorkOrderMaterialDB line,
            ItemMaterialDB master, ItemDB item, string version, string shortVariant, decimal consumption,
            decimal operationScrap, decimal fixedScrap, decimal itemScrap, decimal conversion, int bomStep,
            CancellationToken ct)
        {
            string material = item.ItemCode.Trim();

            // on re-generation, a sub-assembly is replanned only if its own BOM and routing are to be exploded again
            StructureRefresh? merge = run.Merge;
            // On regeneration without a BOM refresh, only lines that already existed in the
            // earlier structure get sub-positions; new lines are left without any.
            if (merge is { RefreshBom: false } && merge.Find(line) is null)
                return;

            // An ExpandId of null counts as "N". In the "W" and "B" combination, which the
            // messages describe as made only for a shortage, batch- or serial-managed items and
            // items with free stock are rejected rather than planned.
            if ((master.ExpandId ?? "N") == "W" && DispositionOf(item) == "B")
            {
                if (item.ManageBatchNumbers == "Y" || item.ManageSerialNumbers == "Y")
                    throw new ExplosionUnsupportedException(
                        $"sub-assembly {material} is only made for a shortage and is kept by batch or serial number");
                if (await FreeStockAsync(material, version, ct) > 0m)
                    throw new ExplosionUnsupportedException(
                        $"sub-assembly {material} is only made for a shortage and has free stock to reserve");
            }

            // The version's BOM and routing codes are used only for items with VersionControl
            // above 1 whose version row exists and has a BOM code. Otherwise the item code serves
            // for both.
            ItemVersionDB? itemVersion = await ItemVersionAsync(material, version, ct);
            string bomCode = itemVersion?.StlItemCode ?? string.Empty;
            string routingCode = itemVersion?.RoutingId ?? string.Empty;
            bool perVersion = item.VersionControl > 1;
            if (!perVersion || itemVersion is null || bomCode.Length == 0)
            {
                bomCode = material;
                routingCode = material;
            }
            // An empty or zero setting means the routing comes from the BOM header. In that case,
            // versioned items take the routing named there.
            string routingChoose = await ReadSetupAsync("item_routing_choose", ct);
            bool routingByBom = IntOr(routingChoose, 0) == 0;
            if (routingByBom && perVersion)
                (_, routingCode) = await BomHeaderRoutingAsync(bomCode, ct);
            // With no routing found, the BOM code doubles as the routing code.
            if ((routingCode ?? string.Empty).Length == 0)
                routingCode = bomCode;

            if (Setting(await ReadSetupAsync("calcstdmtd", ct), "0") == "1")
                throw new ExplosionUnsupportedException(
                    "sub-assembly dates follow the item's lead time (calcstdmtd)");

            // Item scrap is added and then subtracted again, so it stays out of the planned lot
            // quantity and is added back only in the child level's quantity. Example: consumption
            // 4, factor 2.5, operation scrap 1, fixed 0, item scrap 0.5, conversion 2 gives 11.5 /
            // 2 - 0.25 = 5.5.
            decimal total = (consumption * level.Factor + operationScrap + fixedScrap + itemScrap) / conversion
                            - itemScrap / conversion;
            total = WorkOrderMaterialQuantity.Round(total, line.RoundType, line.RoundDecimals ?? 0);

            // The line-number step falls back to 10 when the setting is not positive. The lot
            // limit defaults to 200 and is capped at 1000.
            int positionStep = PositiveOr(await ReadSetupAsync("auftr_pos_schritt", ct), 10);
            bool splitByLotSize = item.LotSize > 0 && Setting(await ReadSetupAsync("auftr_lotsize", ct), "N") == "J";
            int lotLimit = Math.Min(1000, IntOr(await ReadSetupAsync("limitlotsize", ct), 200));
            int lotSizeId = 0;
            int lots = 0;

            // Ends once the whole total is planned. It never runs when the line's item is the
            // level's own item, compared trimmed and case-insensitively, which stops an item from
            // exploding into itself.
            while (total > 0m && !string.Equals(material, level.ItemCode.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                decimal lot = total;
                // Without lot splitting the single lot is the whole total. Example: total 25 and
                // lot size 10 give lots of 10, 10 and 5. With LotSizeProductionUoM 1 and
                // conversion 2, the lot size becomes 5 stock units.
                if (splitByLotSize)
                {
                    // the item's lot size, in stock units
                    lot = item.LotSize!.Value;
                    if (item.LotSizeProductionUoM == 1 && conversion > 0m)
                        lot /= conversion;
                    lot = Math.Min(total, lot);
                    // past the lot limit, the last lot takes all that is left
                    if (++lots > lotLimit)
                        lot = total;
                }

                // Earlier positions are matched per lot through lotSizeId, so the same lot number
                // reuses the same position.
                WorkOrderMaterialDB? existingLine = merge?.Find(line);
                WorkOrderPositionDB? existingPosition = existingLine is null
                    ? null
                    : merge!.FindSubPosition(existingLine, lotSizeId);
                // When the earlier position or line may not be changed, the lot is skipped but
                // still counted. Its quantity is used up and lotSizeId advances, so later lots
                // still match their earlier positions.
                if (merge is not null && !(existingPosition is not null
                        ? merge.ChangeAllowed(existingPosition.LineNumber)
                        : merge.ChangeAllowed(existingLine?.LineNumber ?? line.LineNumber)))
                {
                    total -= lot;
                    lotSizeId++;
                    continue;
                }
                // Only new positions take a fresh line number; a reused position keeps its own.
                if (existingPosition is null)
                    run.LastLineNumber += positionStep;

                // The short variant is passed only when it differs from the parent level's.
                // Quantities go in stock units (lot), in production units (lot * conversion) and
                // as per-unit consumption.
                var seed = new SubPositionSeed(run.Top, existingPosition?.LineNumber ?? run.LastLineNumber, level.StructureLevel,
                    existingLine?.LineNumber ?? line.LineNumber, existingLine?.BomLineId ?? line.BomLineId, item,
                    line.ItemName, line.DrawingNumber, version,
                    shortVariant != level.ShortVariant ? shortVariant : null, lotSizeId, conversion, lot, lot * conversion, itemScrap,
                    consumption / conversion, line.WarehouseCode, bomCode, routingCode,
                    DispositionOf(item), run.ProjectTaskUid);

                // The factory builds a fresh position even for a reused lot. Its values are then
                // copied onto the earlier position, and that earlier object is the one used from
                // here on.
                WorkOrderPositionDB position = await run.SubPositionFactory(seed, ct);
                position.CreatedUser = run.CurrentUser;
                position.ModifiedUser = run.CurrentUser;
                if (existingPosition is not null)
                {
                    ApplyToExistingSubPosition(position, existingPosition);
                    position = existingPosition;
                }
                else
                {
                    run.SubPositions.Add(position);
                }
                merge?.Reached(position);

                // A release problem does not stop the explosion. It marks the work order as locked
                // and records a notice, and processing of this lot continues.
                string? problem = await FindReleaseProblemAsync(run.Header, item, version, bomCode, routingCode, ct);
                if (problem is not null)
                {
                    run.LocksWorkOrder = true;
                    run.Notices.Add(new ExplosionNotice(problem, "ue_fert_ftpos_aufloesen.of_ftpos_save"));
                }

                // Must run before the values are copied back to the line below, because the
                // version may replace the position's item name and drawing number.
                await ApplyVersionSettingsAsync(position, item, routingByBom, ct);

                line.ItemName = position.ItemName;
                line.DrawingNumber = position.DrawingNumber;
                // With several lots, the line ends up pointing at the position of the last lot
                // processed.
                line.ToLineNumber = position.LineNumber;

                if (merge is not null)
                {
                    // When the line was new to the earlier structure and gets adopted, the new
                    // position hangs under the adopted line's BOM line id.
                    WorkOrderMaterialDB? adopted = merge.AdoptOrAdd(line, bomStep);
                    if (existingLine is null && adopted is not null)
                        position.ParentOperationId = adopted.BomLineId;
                }

                // Parameters are copied only for new positions, so a reused position keeps its
                // existing parameters.
                if (existingPosition is null)
                    await CopyParametersAsync(run, position, material, ct);
                run.GroupCounter++;
                // The child level starts at factor 1 and one level deeper. Its quantity includes
                // item scrap in production units, e.g. lot 5.5, scrap 0.5 and conversion 2 give
                // 12. The incremented group counter is passed as both group values.
                var child = new Level(position, material, master.Version ?? string.Empty, shortVariant,
                    bomCode, routingCode, (lot + itemScrap) * conversion, false,
                    level.Depth + 1, 1m, string.Empty, master.PositionId,
                    (short)(level.StructureLevel + 1), 0m, level.ValidDate,
                    run.GroupCounter, run.GroupCounter);
                await ExplodeBomAsync(run, child, 0, ct);
                total -= lot;
                lotSizeId++;
            }
        }

        /// <summary>
        /// Overwrites the earlier position with the freshly built values, with some exceptions.
        /// Warehouse, inspection plan, schema and a null short variant keep their earlier values.
        /// The made quantity, closed state and print flag are reset. The start and confirmation
        /// flags are filled only where still null.
        /// </summary>
        private static void ApplyToExistingSubPosition(WorkOrderPositionDB built, WorkOrderPositionDB existing)
        {
            existing.Project = built.Project;
            existing.ProjectTaskUid = built.ProjectTaskUid;
            existing.Stage = built.Stage;
            existing.ParentLineNumber = built.ParentLineNumber;
            existing.ParentOperationId = built.ParentOperationId;
            existing.ItemCode = built.ItemCode;
            existing.ItemName = built.ItemName;
            existing.DrawingNumber = built.DrawingNumber;
            existing.Version = built.Version;
            if (built.ShortVariant is not null)
                existing.ShortVariant = built.ShortVariant;
            existing.Din = built.Din;
            existing.RawMaterialId = built.RawMaterialId;
            existing.MatchCode = built.MatchCode;
            existing.GroupCode = built.GroupCode;
            existing.QuantityMade = 0m;
            existing.StockUnitOfMeasureCode = built.StockUnitOfMeasureCode;
            existing.UnitOfMeasureCode = built.UnitOfMeasureCode;
            existing.LotSizeId = built.LotSizeId;
            existing.UnitConversionFactor = built.UnitConversionFactor;
            existing.QuantityPlanned = built.QuantityPlanned;
            existing.QuantityConsumption = built.QuantityConsumption;
            existing.QuantityWaste = built.QuantityWaste;
            existing.QuantityOrdered = built.QuantityOrdered;
            existing.PlanningMethod = built.PlanningMethod;
            existing.InventoryItem = built.InventoryItem;
            existing.FromWarehouseCode = built.FromWarehouseCode;
            existing.StlItemCode = built.StlItemCode;
            existing.RoutingId = built.RoutingId;
            if (string.IsNullOrEmpty(existing.WarehouseCode))
                existing.WarehouseCode = built.WarehouseCode;
            existing.QcInspectionPlanId ??= built.QcInspectionPlanId;
            if (string.IsNullOrWhiteSpace(existing.SchemaId))
                existing.SchemaId = built.SchemaId;
            existing.CreatedTimestamp = built.CreatedTimestamp;
            existing.ModifiedTimestamp = built.ModifiedTimestamp;
            existing.CreatedUser = built.CreatedUser;
            existing.ModifiedUser = built.ModifiedUser;
            existing.Closed = false;
            existing.PrintFlag = "N";
            existing.StartDisposition ??= 1;
            existing.StartTimeRequest ??= 1;
            existing.StartBooking ??= 1;
            existing.StartCapacityPlanning ??= 1;
            existing.Confirmed ??= built.Confirmed;
            existing.CanModifyWo ??= 1;
        }

        /// <summary>
        /// Runs the release checks in order and returns the first failure message, or null when all
        /// pass. Missing version, status or header rows count as passing.
        /// </summary>
        private async Task<string?> FindReleaseProblemAsync(WorkOrderDB header, ItemDB item, string version,
            string bomCode, string routingCode, CancellationToken ct)
        {
            // the WorkOrderType is shared by every loop, a sub-assembly included
            if (await RememberAsync($"type-locked:{header.Type ?? string.Empty}",
                    () => FindTypeBlockAsync(header.Type ?? string.Empty, ct)) == 1)
                return null;

            string itemCode = item.ItemCode.Trim();
            // Without an explicit version, the item's default version code is checked.
            string versionKey = version.Length > 0 ? version : item.IVersionCode ?? string.Empty;

            // Item.ProductionRelease "N" means the item is not approved for production
            if ((item.ProductionRelease ?? "Y") != "Y")
                return $"(checkrelease1) Item {itemCode} is not approved for production. See item master - production release";

            ItemVersionDB? itemVersion = await ItemVersionAsync(itemCode, versionKey, ct);
            if (itemVersion is not null)
            {
                // A null Release counts as 1 and a null Block as 0, so only explicit values can
                // fail this check.
                if ((itemVersion.Release ?? 1) != 1 || (itemVersion.Block ?? 0) != 0)
                    return $"(checkrelease3) This item version {itemCode} / {versionKey} has not been released or is blocked.";
                int? canCreateWo = (await ItemVersionStatusAsync(itemVersion.Status ?? string.Empty, ct))?.CanCreateWo;
                if ((canCreateWo ?? 1) == 0)
                    return $"(checkrelease4) Work order creation for item version {itemCode} / {versionKey} is blocked.";
            }

            // BOM and routing header results are cached per code. A header fails unless its first
            // value is 0 or null and its second is 1 or null.
            var bomRelease = await RememberAsync($"bomrelease:{bomCode}",
                () => FindHeaderReleaseAsync(beasContext.BillOfMaterialHeaders.AsNoTracking(), bomCode, ct));
            if (bomRelease is { } bom && ((bom.Item1 ?? 0) != 0 || (bom.Item2 ?? 1) != 1))
                return $"(checkrelease5) The BOM {bomCode} for product version {itemCode} / {versionKey} has not ben released or is blocked.";

            var routingRelease = await RememberAsync($"routingrelease:{routingCode}",
                () => FindHeaderReleaseAsync(beasContext.RoutingHeaders.AsNoTracking(), routingCode, ct));
            if (routingRelease is { } routing && ((routing.Item1 ?? 0) != 0 || (routing.Item2 ?? 1) != 1))
                return $"(checkrelease7) The routing {routingCode} for item version {itemCode} / {versionKey} has not been released or blocked.";

            return null;
        }

        /// <summary>
        /// Lets the item version override the position's texts and start flags. It returns early
        /// when the position has no version or the version row is missing.
        /// </summary>
        private async Task ApplyVersionSettingsAsync(WorkOrderPositionDB position, ItemDB item, bool routingByBom, CancellationToken ct)
        {
            string version = position.Version ?? string.Empty;
            if (version.Length == 0) return;
            string itemCode = item.ItemCode.Trim();

            ItemVersionDB? itemVersion = await ItemVersionAsync(itemCode, version, ct);
            if (itemVersion is null) return;

            if (!string.IsNullOrEmpty(itemVersion.Description))
                position.ItemName = itemVersion.Description.Length > 100 ? itemVersion.Description[..100] : itemVersion.Description;
            if (!string.IsNullOrEmpty(itemVersion.DrawingNumber))
                position.DrawingNumber = itemVersion.DrawingNumber;
            if (!string.IsNullOrEmpty(itemVersion.RevisionLevel))
                position.RevisionLevel = itemVersion.RevisionLevel;

            string status = itemVersion.Status ?? string.Empty;
            // A missing status row leaves every flag as built.
            ItemVersionStatusDB? itemStatus = await ItemVersionStatusAsync(status, ct);
            if (itemStatus is not null)
            {
                // 2, or no value, leaves the position's own setting
                if ((itemStatus.StartTimeRequest ?? 2) != 2) position.StartTimeRequest = itemStatus.StartTimeRequest;
                if ((itemStatus.StartBooking ?? 2) != 2) position.StartBooking = itemStatus.StartBooking;
                if ((itemStatus.StartCapacityPlanning ?? 2) != 2) position.StartCapacityPlanning = itemStatus.StartCapacityPlanning;
                if ((itemStatus.Confirmed ?? 2) != 2) position.Confirmed = itemStatus.Confirmed;
                if ((itemStatus.StartDisposition ?? 2) != 2) position.StartDisposition = itemStatus.StartDisposition;
                if ((itemStatus.CanModifyWo ?? 2) != 2) position.CanModifyWo = itemStatus.CanModifyWo;
            }

            // without a bill of material on the version, the item's own number is used
            if (item.VersionControl < 2 || string.IsNullOrEmpty(itemVersion.StlItemCode))
            {
                position.StlItemCode = position.ItemCode;
                position.RoutingId = position.ItemCode;
            }
            // For versioned items in BOM-driven routing mode, the routing is cleared when the BOM
            // header under the item's own code names no routing. This can undo the assignment just
            // above.
            if (routingByBom && item.VersionControl > 1 &&
                string.IsNullOrEmpty((await BomHeaderRoutingAsync(itemCode, ct)).Item2))
                position.RoutingId = string.Empty;
        }

        /// <summary>
        /// Item parameters are read once per item code and cached. Each one becomes a position
        /// parameter keyed by the position's DocEntry and line number and stamped with the run's
        /// time and user.
        /// </summary>
        private async Task CopyParametersAsync(Run run, WorkOrderPositionDB subPosition, string itemCode, CancellationToken ct)
        {
            var parameters = await RememberAsync($"parameters:{itemCode}",
                () => beasContext.ItemParameters.AsNoTracking()
                    .Where(p => p.ItemCode == itemCode).ToListAsync(ct));
            foreach (var parameter in parameters)
                run.Parameters.Add(new WorkOrderPositionParameterDB
                {
                    DocEntry = subPosition.DocEntry,
                    LineNumber = subPosition.LineNumber,
                    Parameter = parameter.Parameter,
                    Contents = parameter.Contents,
                    SortId = parameter.SortId,
                    CreatedTimestamp = run.Now,
                    ModifiedTimestamp = run.Now,
                    CreatedUser = run.CurrentUser,
                    ModifiedUser = run.CurrentUser
                });
        }

        /// <summary>
        /// Resolves codes by precedence: the level's own codes, then the version's codes for
        /// versioned items, then the BOM header's routing, and finally the item code.
        /// </summary>
        private async Task<(string BomCode, string RoutingCode, string Version)> ResolveCodesAsync(Level level, CancellationToken ct)
        {
            string itemCode = level.ItemCode.Trim();
            string bomCode = level.BomCode;
            string routingCode = level.RoutingCode;
            string version = level.Version;
            if (bomCode.Length == 0)
            {
                ItemDB? item = await ItemAsync(itemCode, ct);
                if (version.Length == 0) version = item?.IVersionCode ?? string.Empty;
                if (version.Length > 0 && item?.VersionControl > 1)
                {
                    ItemVersionDB? itemVersion = await ItemVersionAsync(itemCode, version, ct);
                    bomCode = string.IsNullOrEmpty(itemVersion?.StlItemCode) ? itemCode : itemVersion.StlItemCode;
                    routingCode = string.IsNullOrEmpty(itemVersion?.RoutingId) ? itemCode : itemVersion.RoutingId;
                }
            }
            // Tests the level's original routing, so a routing taken from the version can still be
            // replaced by the BOM header's routing.
            if (level.RoutingCode.Length == 0)
            {
                var (byBom, routing) = await BomHeaderRoutingAsync(bomCode, ct);
                if (byBom) routingCode = routing ?? string.Empty;
            }
            // Blank codes fall back: the BOM to the item code, the routing to the BOM code.
            if (bomCode.Trim().Length == 0) bomCode = itemCode;
            if (routingCode.Trim().Length == 0) routingCode = bomCode;
            return (bomCode, routingCode, version);
        }

        /// <summary>
        /// A null bound is open on that side; only the date parts of the bounds are compared with
        /// validDate.
        /// </summary>
        private static bool IsValidOn(DateTime? from, DateTime? to, DateTime validDate) =>
            (from ?? validDate).Date <= validDate && (to ?? validDate).Date >= validDate;

        /// <summary>
        /// Definitions not exactly VariantLetters long, or equal to AllVariantsOff, allow every
        /// variant. Otherwise the letter at the variant's alphabet position must be 'J', e.g.
        /// variant "C" reads index 2. The short variant must not be empty.
        /// </summary>
        private static bool MatchesVariant(string? definition, string shortVariant)
        {
            string value = (definition ?? string.Empty).Trim();
            if (value.Length != VariantLetters || value == AllVariantsOff) return true;
            int position = shortVariant[0] - 'A';
            return definition!.Length > position && definition[position] == 'J';
        }

        /// <summary>
        /// An empty version matches everything. Otherwise the version must lie ordinally within
        /// from and a non-empty to. A non-blank area list must also contain it in single quotes:
        /// version "B" with range "A" to "C" and area "'B','D'" matches.
        /// </summary>
        private static bool MatchesVersion(string? from, string? to, string? area, string version)
        {
            if (version.Length == 0) return true;
            string start = from ?? string.Empty;
            string end = to ?? string.Empty;
            if (string.CompareOrdinal(start, version) > 0 || (string.CompareOrdinal(end, version) < 0 && end.Length > 0))
                return false;
            string areas = area ?? string.Empty;
            return areas.Trim().Length == 0
                || areas.Contains($"'{version}'", StringComparison.Ordinal);
        }

        /// <summary>
        /// Phantom items always report disposition "S"; all others report their own disposition, or
        /// empty.
        /// </summary>
        private static string DispositionOf(ItemDB item) =>
            item.Phantom == "Y" ? "S" : item.Disposition ?? string.Empty;

        /// <summary>
        /// The per-type flag is cached. A missing type yields no flag and therefore false.
        /// </summary>
        public async Task<bool> ExpandsAllAsync(WorkOrderDB header, CancellationToken ct = default)
        {
            string type = header.Type ?? string.Empty;
            int? flag = await RememberAsync($"type-expand:{type}",
                () => beasContext.ProductionTypes.AsNoTracking().Where(t => t.Code == type)
                    .Select(t => t.ExpandAll).FirstOrDefaultAsync(ct));
            return flag == 1;
        }

        private async Task<bool> HasScriptAsync(string itemCode, string parameter, CancellationToken ct)
        {
            IReadOnlyList<string> values = await RememberAsync($"script:{itemCode}\u0001{parameter}", () =>
                beasContext.ItemParameters.AsNoTracking()
                    .Where(p => p.ItemCode == itemCode && p.Parameter == parameter)
                    .Select(p => p.Contents).ToListAsync(ct));
            // Only parameter contents with visible text count.
            return values.Any(HasText);
        }

        /// <summary>
        /// Null results are cached too, so a missing item is queried only once per item code.
        /// </summary>
        private async Task<ItemDB?> ItemAsync(string itemCode, CancellationToken ct)
        {
            if (items.TryGetValue(itemCode, out var cached))
                return cached;
            ItemDB? item = await beasContext.Items.AsNoTracking().FirstOrDefaultAsync(i => i.ItemCode == itemCode, ct);
            items[itemCode] = item;
            return item;
        }

        private static bool HasText(string? value) => !string.IsNullOrWhiteSpace(value);

        private static void RecordFormulaSite(Run run, ExplosionFormulaSite site)
        {
            // Sites are recorded only when the run collects them and the site carries formula
            // info.
            if (run.FormulaSites is not null && HasText(site.CaftInfo))
                run.FormulaSites.Add(site);
        }

        /// <summary>
        /// Blanks the item-derived fields and zeroes the costs of a line that has no item.
        /// </summary>
        private static void FillLineWithoutItem(WorkOrderMaterialDB line)
        {
            line.Form = "Q";
            line.ConsumptionUnit = string.Empty;
            line.WarehouseUnit = string.Empty;
            line.PlanningMethod = string.Empty;
            line.DrawingNumber = string.Empty;
            line.Version = string.Empty;
            line.DinStandard = string.Empty;
            line.RawMaterialId = string.Empty;
            line.MatchCode = string.Empty;
            line.Group = string.Empty;
            line.MaterialCost = 0m;
            line.FullCostSurcharge = 0m;
            line.MarginalCostSurcharge = 0m;
        }

        /// <summary>
        /// Adds to the line's quantities instead of replacing them, so repeated calls for the same
        /// line accumulate. Scrap resets to zero whenever the master's quantity-per is zero, and
        /// the stock quantity mirrors the consumption quantity.
        /// </summary>
        private static void FillUnknownItem(WorkOrderMaterialDB line, ItemMaterialDB master, decimal scrap, decimal factor)
        {
            line.ConsumptionQuantity += master.ConsumptionQuantity * factor;
            line.Scrap = master.QuantityPer == 0m ? 0m : line.Scrap + scrap;
            line.StockQuantity = line.ConsumptionQuantity;
            line.ConsumptionUnit = string.Empty;
            line.WarehouseUnit = string.Empty;
            line.PlanningMethod = string.Empty;
            line.MaterialCost = 0m;
            line.FullCostSurcharge = 0m;
            line.MarginalCostSurcharge = 0m;
            line.ItemName = string.Empty;
            line.DrawingNumber = string.Empty;
            line.Version = string.Empty;
            line.DinStandard = string.Empty;
            line.RawMaterialId = string.Empty;
            line.MatchCode = string.Empty;
            line.Group = string.Empty;
        }
    }
}
