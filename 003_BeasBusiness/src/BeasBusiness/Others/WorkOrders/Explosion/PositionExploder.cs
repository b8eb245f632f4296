/*
 * Turns one bill of materials of a work-order position into work-order material lines, recursing
 * into phantom assemblies and handing made sub-assemblies to their own creation step.
 * ExplodeBomAsync first resolves the BOM and routing codes of the level and loads their lines
 * through RememberAsync. It batch-loads the component items into the shared items map and reads
 * setup values that control numbering, scrap and valuation. Each valid line is then copied, filled
 * with quantities, scrap and price, and numbered into run.Materials and run.Links. The routing of
 * the level is exploded after every material line, and the last number used is returned so the
 * caller's numbering continues from it.
 */
using System.Linq;

using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders.Explosion
{
    internal sealed partial class PositionExploder
    {
        /// <summary>
        /// Explodes one BOM: resolves the codes of the version, projects every valid
        /// line of it into storage and explodes the sub-assemblies.
        /// </summary>
        private async Task<int> ExplodeBomAsync(
            Run run, Level level, int lastId, CancellationToken ct)
        {
            // Beyond MaxLevels the level is dropped without error and the number counter comes
            // back unchanged, which also ends phantom recursion that loops back on itself.
            if (level.Depth > MaxLevels)
                return lastId;

            if (await HasScriptAsync(level.ItemCode, "script-start", ct))
                throw new ExplosionUnsupportedException(
                    $"item {level.ItemCode} runs a start script");

            (string bomCode, string routingCode, string version) =
                await ResolveCodesAsync(level, ct);

            // Lines come from the database unsorted and are ordered in memory by SortId, then
            // PositionId, so the loop index used by the routing scrap factor follows BOM order.
            var allLines = await RememberAsync(
                $"bom:{bomCode}",
                async () =>
                    (await beasContext.ItemMaterials.AsNoTracking()
                        .Where(line => line.ItemCode == bomCode)
                        .ToListAsync(ct))
                    .OrderBy(line => line.SortId).ThenBy(line => line.PositionId)
                    .ToList());

            var routingLines = await RememberAsync(
                $"routing:{routingCode}",
                async () =>
                    (await beasContext.ItemRoutings.AsNoTracking()
                        .Where(operation => operation.ItemCode == routingCode)
                        .ToListAsync(ct))
                    .OrderBy(operation => operation.SortId).ThenBy(operation => operation.PositionId)
                    .ToList());

            // every item that appears: asking per material would be a round trip per line.
            var unknown = allLines
                .Select(line => (line.MaterialCode ?? string.Empty).Trim())
                .Where(code => code.Length > 0 && !items.ContainsKey(code))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // One query fetches all missing item codes. Codes still absent afterwards are stored
            // as null, so later lookups find the key and take the unknown-item path instead of
            // querying again.
            if (unknown.Count > 0)
            {
                foreach (var known in await beasContext.Items.AsNoTracking()
                    .Where(i => unknown.Contains(i.ItemCode)).ToListAsync(ct))
                    items[known.ItemCode.Trim()] = known;

                // a material can no longer be there: stop asking
                foreach (var code in unknown.Where(code => !items.ContainsKey(code)))
                    items[code] = null;
            }

            // when the add-on owns the numbering, the components are renumbered too
            bool ownNumbers = Setting(await ReadSetupAsync("auftr_stleigen", ct), "N")
                .ToUpperInvariant() == "J";

            // Disposition S or the phantom flag marks a phantom; a single phantom component
            // switches the whole level to renumbering.
            bool hasPhantom = level.IsPhantom
                || allLines.Any(line => items.GetValueOrDefault(
                    (line.MaterialCode ?? string.Empty).Trim()) is { } component
                    && (component.Phantom == "Y" || component.Disposition == DispositionPhantom));
            // Renumbering is needed when a phantom is present or the add-on numbers lines itself;
            // only in the first case are numbers also forced onto SortId below.
            bool renumber = hasPhantom || ownNumbers;
            if (run.Merge != null)
            {
                // For a phantom level the merge must accept the assembly's code, line and original
                // position as one consistent pairing, otherwise the exploded lines could not be
                // matched back.
                if (level.IsPhantom && !run.Merge.CheckPhantom(
                    level.ItemCode.Trim(), level.Position.LineNumber, level.OriginalPositionId))
                    throw new ExplosionUnsupportedException($"phantom {level.ItemCode.Trim()} is on the position under two different numbers and cannot be matched");

                if (hasPhantom)
                {
                    // With a phantom on this level, the merge keeps the existing BOM and routing
                    // instead of deleting them.
                    run.Merge.DeleteBom = false;
                    run.Merge.DeleteRouting = false;
                }
            }
            // Merging equal materials across phantom assemblies is a setting this exploder rejects
            // rather than ignores.
            if (hasPhantom && Setting(await ReadSetupAsync("auftr_sadd", ct), "N") == "J")
                throw new ExplosionUnsupportedException("equal materials of phantom assemblies are merged (auftr_sadd)");

            // The numbering step defaults to 10 when the setting is missing or not positive.
            int step = PositiveOr(await ReadSetupAsync("auftr_stl_schritt", ct), 10);
            string negativeValuation = Setting(await ReadSetupAsync("price_negativ_bom", ct), "E");
            string valuation = Setting(await ReadSetupAsync("kalk_bewertung", ct), "E");
            string secondValuation = Setting(await ReadSetupAsync("kalk_bewertung2", ct), "N").Trim();
            // A blank second valuation is treated as "N", the same as when the setting is missing.
            if (secondValuation.Length == 0)
                secondValuation = "N";
            bool specialPrices = Setting(await ReadSetupAsync("kalk_bsonderpreis", ct), "N") == "J";
            bool densityFromItem = Setting(await ReadSetupAsync("artikel_spezgew", ct), "") == "J";
            int routingScrapBehavior = IntOr(await ReadSetupAsync("routingmatscrapbehavior", ct), 1);
            int scrapCalculation = IntOr(await ReadSetupAsync("matscrapcalculation", ct), 1);

            // Only operations with an active formula (null counts as active), a nonzero fixed
            // scrap and a date range covering the level date feed the routing scrap factor.
            var scrappingOperations = routingLines
                .Where(o => !(o.ActiveFormula ?? "J").StartsWith('N')
                    && o.ScrapFixedQty.GetValueOrDefault() != 0
                    && IsValidOn(o.DateFrom, o.DateTo, level.ValidDate))
                .ToList();

            var position = level.Position;
            decimal phantomFactor = 0;
            for (int index = 0; index < allLines.Count; index++)
            {
                var master = allLines[index];
                // Lines outside the valid date, the level's variant or the resolved version are
                // skipped before any formula check.
                if (!IsValidOn(master.DateFrom, master.DateTo, level.ValidDate)
                    || !MatchesVariant(master.VariantsRaw, level.ShortVariant)
                    || !MatchesVersion(
                        master.IVersionFrom, master.IVersionTo, master.IVersionRange, version))
                    continue;

                // This check runs before the inactive check, so formula sites are recorded even on
                // inactive lines. A line carrying only CAFT info is tolerated when the run
                // collects formula sites; scripts or "<" in the additional text always stop the
                // explosion.
                if (run.FormulasActive && (HasText(master.CaftInfo) || HasText(master.Scripts)
                    || (master.AdditionalText ?? "").Contains('<')))
                {
                    bool formulaOnly = !HasText(master.Scripts)
                        && !(master.AdditionalText ?? "").Contains('<');
                    RecordFormulaSite(run, new ExplosionFormulaSite(level.Position, "Material",
                        bomCode, master.PositionId, master.MaterialCode?.Trim(),
                        master.CaftInfo ?? string.Empty, master));
                    if (run.FormulaSites == null || !formulaOnly)
                        throw new ExplosionUnsupportedException($"BOM line {master.PositionId} of {bomCode} runs a formula or script");
                }

                // A null active flag counts as active; only "N" in any case skips the line.
                if ((master.IsActiveRaw ?? "J").ToUpperInvariant() == "N")
                    continue;

                // DocEntry and LineNumber are set again after the column copy so the master line's
                // own values cannot remain on the new line.
                var line = new WorkOrderMaterialDB { DocEntry = position.DocEntry, LineNumber = position.LineNumber, BomLineId = 0 };
                ColumnCopier.Copy(master, line);
                line.DocEntry = position.DocEntry;
                line.LineNumber = position.LineNumber;

                // a component inside a phantom assembly is charged to that assembly's routing
                if (level.LinkedOperation.Length > 0
                    && ParseInt(level.LinkedOperation) > 0 && (master.LinkedOperation ?? 0) == 0)
                    line.OperationId = -ParseInt(level.LinkedOperation);

                // All quantities start at zero because the steps below add to them with +=.
                line.StockQuantity = 0;
                line.ConsumptionQuantity = 0;
                line.WasteQuantityWarehouse = 0;
                line.WasteQuantity = 0;
                line.Scrap = 0;
                line.BookedQuantity = 0;

                string material = (line.ItemCode ?? string.Empty).Trim();
                ItemDB? item = material.Length == 0 ? null : items.GetValueOrDefault(material);
                if (string.IsNullOrEmpty(line.WarehouseCode))
                    line.WarehouseCode = item?.DefaultWarehouse;

                // COL_ZU_VERW_QTY: the quantity arrives already in the warehouse unit
                line.UnitConversionFactor = 1;

                line.OriginalPositionId = master.PositionId;
                line.CreatedTimestamp = run.Now;
                line.CreatedUser = run.CurrentUser;
                line.ModifiedUser = run.CurrentUser;
                line.ModifiedTimestamp = run.Now;

                decimal fixedScrap = master.ScrapFixedQty ?? 0;
                decimal consumption = 0;
                decimal itemScrap = 0;
                decimal operationScrap = 0;
                decimal conversion = 1;
                string lineVersion = string.Empty;

                // Three cases follow: a line without a material code, a code with no item found,
                // and a known item with full quantity, scrap and price handling.
                if (material.Length == 0)
                {
                    FillLineWithoutItem(line);
                    if (level.IsPhantom) line.PhantomAssemblyGroup = level.ItemCode;
                }
                else if (item == null)
                {
                    FillUnknownItem(line, master, fixedScrap + level.Scrap, level.Factor);
                    if (level.IsPhantom) line.PhantomAssemblyGroup = level.ItemCode;
                }
                else
                {
                    // An item name with both "<" and ">" is taken as a formula placeholder and is
                    // not supported while formulas are active.
                    if (run.FormulasActive && (item.ItemName ?? "").Contains('<') && (item.ItemName ?? "").Contains('>'))
                        throw new ExplosionUnsupportedException($"the name of {material} carries a formula placeholder");

                    lineVersion = await ApplyItemDataAsync(item, line, master, densityFromItem, ct);

                    if (level.IsPhantom)
                    {
                        line.PhantomAssemblyGroup = level.ItemCode;
                        line.PhantomAssemblyGroupQuantity = level.Quantity;
                        line.PhantomAssemblyGroupPosition = level.OriginalPositionId;
                    }

                    // A missing amount or -1 both mean one unit per parent.
                    decimal per = master.QuantityPer is { } q && q != -1 ? q : 1;
                    decimal consumptionQty = master.ConsumptionQuantity;

                    if (per == 0)
                    {
                        // a line without a per-unit amount: its scrap is fixed, not a product
                        line.ConsumptionQuantity += consumptionQty;
                        consumption = consumptionQty;
                    }
                    else
                    {
                        // With a level factor below 0.9 the amounts are scaled up by 10000 so the
                        // stored consumption keeps its precision. The ratio is unchanged: per 1,
                        // consumption 2 becomes 10000 and 20000, and consumption stays 2 times the
                        // level quantity.
                        if (level.Factor < 0.9m)
                        {
                            per *= 10000;
                            consumptionQty *= 10000;
                            line.QuantityPer = per;
                        }
                        line.ConsumptionQuantity += consumptionQty * level.Factor;
                        // Example: consumption 3 per 2 units for a level quantity of 10 gives 3 *
                        // 10 / 2 = 15.
                        consumption = consumptionQty * level.Quantity / per;
                    }

                    // the input quantity, factor and unit start out as the consumption data and
                    // only take the BOM line's input data when its unit differs from the
                    // consumption unit and is an active unit of the item's unit group
                    line.InputQuantity = line.ConsumptionQuantity;
                    line.InputFactor = 1;
                    line.InputUnit = line.ConsumptionUnit;
                    // The BOM line's input data is used only for a per-unit line whose input unit
                    // differs from the consumption unit and is an active unit of the item's group.
                    if (per != 0 && line.ConsumptionUnit != (master.InputUnitCode ?? line.ConsumptionUnit)
                        && await IsActiveUnitOfGroupAsync(item.UoMGroupEntry, master.InputUnitCode, ct))
                    {
                        line.InputQuantity = master.InputQuantity;
                        line.InputFactor = master.InputFactor;
                        line.InputUnit = master.InputUnitCode;
                    }

                    decimal desired = consumption + fixedScrap;
                    // The scrap table is consulted with the planned consumption plus the fixed
                    // scrap.
                    itemScrap = await ScrapQuantityAsync(item.ScrapTableCode, desired, item.Scrap ?? 0, ct);
                    decimal routingFactor = RoutingScrapFactor(
                        routingScrapBehavior, scrappingOperations, level.ShortVariant, version,
                        allLines, master, index);

                    // Phantom components of a renumbered level do not get their quantities
                    // recalculated during the warehouse unit conversion.
                    bool skipRecalc = renumber && (item.Phantom == "Y" || DispositionOf(item) == DispositionPhantom);
                    conversion = await ConvertToWarehouseUnitAsync(line, item.UoMGroupEntry, !skipRecalc, ct);

                    decimal operationFactor = master.ScrapPercentage ?? 0;
                    if (operationFactor != 0 && master.DontPostScrap != 1)
                    {
                        // Example with consumption 100 and 10 percent: mode 2 gives 100 * 10 / 90
                        // = 11.11 (scrap on the gross amount), any other mode gives 100 / 100 * 10
                        // = 10.
                        operationScrap = scrapCalculation == 2
                            ? consumption * operationFactor / (100 - operationFactor)
                            : consumption / 100 * operationFactor;
                        operationScrap *= level.Factor;
                    }
                    // The routing factor raises net plus operation scrap: with factor 1.05,
                    // consumption 100 and operation scrap 10, scrap grows by 110 * 0.05 to 15.5. A
                    // factor of 1 adds nothing.
                    operationScrap += (consumption + operationScrap) * (routingFactor - 1);

                    // A line without a per-unit amount carries no waste or scrap at all.
                    if (per == 0)
                    {
                        line.WasteQuantityWarehouse = 0;
                        line.WasteQuantity = 0;
                        line.Scrap = 0;
                    }
                    else
                    {
                        // The warehouse waste is the fixed scrap divided by the unit conversion
                        // factor returned above.
                        line.WasteQuantityWarehouse += (fixedScrap + level.Scrap) / conversion;
                        line.WasteQuantity += fixedScrap + level.Scrap;
                        // Made items take only operation and routing scrap; bought items add the
                        // item's own scrap.
                        line.Scrap += item.ProcurementMethod == ProcurementMade ? operationScrap : itemScrap + operationScrap;
                    }

                    // Example: stock quantity 4 per 2 for a level quantity of 10 is priced as 20.
                    // A null amount divides by 1; an amount of 0 takes the stock quantity as it
                    // is.
                    decimal stockQty = line.QuantityPer.GetValueOrDefault(-1) != 0
                        ? (line.StockQuantity ?? 0) * level.Quantity / line.QuantityPer.GetValueOrDefault(1)
                        : (line.StockQuantity ?? 0);
                    // The preferred vendor is passed only when special prices are enabled, and a
                    // negative quantity is valued by the separate negative valuation setting.
                    line.MaterialCost = await PriceAsync(material, line.WarehouseCode, stockQty,
                        specialPrices ? (item.PreferredVendor ?? "") : "",
                        stockQty < 0 ? negativeValuation : valuation, secondValuation, ct);
                }

                line.TotalQuantityWarehouseUnit = TotalQuantity(line, level.Quantity);
                // A negative id set above for phantom components is kept; only lines with no
                // operation get the level's linked operation.
                if (ParseInt(level.LinkedOperation) != 0 && (line.OperationId ?? 0) == 0)
                    line.OperationId = ParseInt(level.LinkedOperation);

                line.ProjectUid = run.ProjectTaskUid;
                run.Materials.Add(line);
                // The counter always advances by one step. With a phantom the line gets that
                // number everywhere. With own numbering alone only the text and ids use it.
                // Otherwise the counter jumps to the master's position id and SortId follows the
                // list order.
                lastId += step;
                if (hasPhantom)
                {
                    line.SortId = lastId;
                    line.BomLineId = lastId;
                    line.PositionText = Text(lastId);
                }
                else
                {
                    line.PositionText = ownNumbers ? Text(lastId) : master.PositionText;

                    if (renumber)
                    {
                        line.BomLineId = lastId;
                        line.SortId = lastId;
                    }
                    else
                    {
                        lastId = master.PositionId;
                        line.BomLineId = lastId;
                        line.SortId = run.Materials.Count;
                    }
                }

                // The link records the BOM group, operation group and operation used later to plan
                // the line together with its level.
                run.Links[line] = (level.BomGroup, level.OperationGroup, line.OperationId ?? 0);
                line.Closed = false;

                string childVariant = string.IsNullOrWhiteSpace(line.ShortVariant)
                    ? level.ShortVariant
                    : line.ShortVariant;
                string disposition = item == null ? string.Empty : DispositionOf(item);
                bool isPhantom = item?.Phantom == "Y" || disposition == DispositionPhantom;
                // The step taken for this line is given back because the phantom line is removed
                // and its contents take its place in the numbering.
                if (isPhantom && renumber)
                {
                    lastId -= step;
                    // Amount per parent unit plus fixed scrap spread over the level: consumption 6
                    // per 2, fixed scrap 5, level quantity 10 gives 3 + 0.5 = 3.5. The quantity
                    // check avoids dividing by zero.
                    if (level.Quantity > 0)
                        phantomFactor = (line.QuantityPer.GetValueOrDefault(-1) != 0
                            ? line.ConsumptionQuantity.GetValueOrDefault() / line.QuantityPer.GetValueOrDefault(1) + fixedScrap / level.Quantity
                            : line.ConsumptionQuantity.GetValueOrDefault() + fixedScrap / level.Quantity);

                    // Each phantom explosion gets a new group number for its routing, and a new
                    // BOM group as well when it is linked to no operation.
                    run.GroupCounter++;
                    // a line on the phantom's own routing position stays together with the
                    // whole series of the assembly, a line on another position is planned
                    // together with the operation it is linked to
                    string containingRouting = (master.LinkedOperation ?? 0) == 0
                        ? level.LinkedOperation
                        : Text(master.LinkedOperation.Value);
                    long containingBom = containingRouting.Length > 0 ? level.BomGroup : run.GroupCounter;
                    long routingGroup = run.GroupCounter;

                    // the phantom itself is consumed: the material list shows what is
                    // inside it, not the assembly
                    run.Materials.Remove(line);
                    run.Links.Remove(line);
                    // The assembly is not exploded when it refers to the level's own item or when
                    // all its quantities are zero. The recursion returns the counter so numbering
                    // continues after its contents.
                    if (!string.Equals(material, level.ItemCode.Trim(), StringComparison.OrdinalIgnoreCase)
                        && consumption + operationScrap + fixedScrap != 0)
                        lastId = await ExplodeBomAsync(run, new Level(
                            position, material, master.Version ?? string.Empty, childVariant, string.Empty,
                            string.Empty, level.Quantity, true, level.Depth + 1, phantomFactor,
                            containingRouting, master.PositionId, level.StructureLevel, itemScrap,
                            level.ValidDate, containingBom, routingGroup), lastId, ct);
                }
                else if (item != null
                    && (disposition == DispositionOrderRelated || run.ExpandAll
                        || (disposition == DispositionStockRelated && (master.ExpandId ?? "N") is "A" or "W"))
                    && item.ProcurementMethod == ProcurementMade && consumption > 0)
                {
                    // consumption > 0, not != 0: a line whose quantity is an amount of a
                    // negative sign is not expanded, but still planned by its own figures
                    await CreateSubAssembliesAsync(run, level, line, master, item,
                        lineVersion, childVariant,
                        consumption, operationScrap, fixedScrap, itemScrap, conversion, step, ct);
                }
                else
                {
                    // Lines that are neither phantoms nor sub-assemblies go to the merge, when one
                    // is active, with the numbering step.
                    run.Merge?.AdoptOrAdd(line, step);
                }
            }

            // The routing is exploded only after every material line, so the operation links
            // gathered above are complete.
            await ExplodeRoutingAsync(run, level, routingCode, version, routingLines, hasPhantom, ct);
            // The returned counter lets a phantom parent continue numbering after the last line
            // placed here.
            return lastId;
        }
    }
}
