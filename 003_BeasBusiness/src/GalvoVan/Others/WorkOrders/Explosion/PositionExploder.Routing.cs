/*
 * Turns the master routing lines of one exploded level into work-order operations and gathers them
 * on the shared Run. ExplodeRoutingAsync reads setup values once, then filters each master line by
 * validity date, variant, version and take-over formula. Each kept line gets an id, its copied
 * columns, cost rates, surcharges and tools, and it is handed to Run.Merge when a merge is
 * present. Master-slave references are translated only after every line is added, so they resolve
 * wherever the master sits in the list. The static helpers parse the flag and formula strings,
 * round rates and make operation ids unique per position line.
 */
#pragma warning disable SA1309
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders.Explosion;

internal sealed partial class PositionExploder
{
    private async Task ExplodeRoutingAsync(Run run, Level level, string routingCode, string version, List<ItemRoutingDB> routingLines, bool bomHasPhantom, CancellationToken ct)
    {
        // Only the exact value "J" keeps lines that fall outside their validity dates; such lines
        // are then copied with Active "N" instead of being skipped.
        var keepInactive = Setting(await ReadSetupAsync("wonew_inactivwo", ct), "N") == "J";
        // A phantom in the BOM forces renumbering no matter what the setting says.
        var renumber = bomHasPhantom || Truthy(Setting(await ReadSetupAsync("auftr_apleigen", ct), "N"));
        var step = PositiveOr(await ReadSetupAsync("auftr_apl_schritt", ct), 10);
        var costDivisor = IntOr(await ReadSetupAsync("arbplatz_kstje", ct), 1);
        // Zero becomes 1 because every cost column below is divided by this value.
        if (costDivisor == 0) costDivisor = 1;
        var defaultPer = PositiveOrNonZero(await ReadSetupAsync("st_apl_je", ct));
        var defaultTimePer = PositiveOrNonZero(await ReadSetupAsync("st_apl_zeit", ct));
        var createsQcOrders = Setting(await ReadSetupAsync("fert_qsanlage", ct), "");
        var position = level.Position;

        // The tools of the whole routing are loaded once and cached under this key. Each operation
        // later takes only the tools that carry its master PositionId.
        var masterTools = await RememberAsync($"tools:{routingCode}", () => beasContext.ItemRoutingTools.AsNoTracking()
            .Where(tool => tool.ItemCode == routingCode).ToListAsync(ct));
        // Renumbering continues after the highest PosId already on this position line in the run,
        // or after 0 if it has none. For example, with existing ids 10 and 20 and a step of 10,
        // the first new operation gets 30.
        var lastId = run.Operations.Where(o => o.LineNumber == position.LineNumber).Select(o => o.PosId).DefaultIfEmpty(0).Max();
        var added = new List<(ItemRoutingDB Master, WorkOrderRoutingDB Position)>();
        foreach (var master in routingLines)
        {
            var active = true;
            // A line outside its date range is dropped unless inactive lines are kept.
            if (!IsValidOn(master.DateFrom, master.DateTo, level.ValidDate))
            {
                if (!keepInactive) continue;
                active = false;
            }

            // A variant or version mismatch always drops the line, even when inactive lines are
            // kept.
            if (!MatchesVariant(master.ShortVariantDef, level.ShortVariant)
                || !MatchesVersion(master.IVersionFrom, master.IVersionTo, master.IVersionRange, version)) continue;
            // This only marks the line inactive. Whether it is dropped is decided further down,
            // after any formula site has been recorded.
            if (!TakenOver(master.ActiveFormula, level.Quantity) || FlagAt(master.Flags, 2) == 1) active = false;

            // A line with only CaftInfo is recorded as a formula site and processing continues.
            // Scripts, or a '<' in the description, throw after recording. A missing FormulaSites
            // list also throws, even for a formula-only line.
            if (run.FormulasActive && (HasText(master.CaftInfo) || HasText(master.Scripts) || (master.OperationDescription ?? "").Contains('<')))
            {
                var formulaOnly = !HasText(master.Scripts) && !(master.OperationDescription ?? "").Contains('<');
                RecordFormulaSite(run, new ExplosionFormulaSite(position, "Routing", routingCode, master.PositionId, level.ItemCode.Trim(), master.CaftInfo ?? string.Empty, master));
                if (run.FormulaSites == null || !formulaOnly)
                    throw new ExplosionUnsupportedException($"operation {master.PositionId} of {routingCode} runs a formula or script");
            }

            // Lines deactivated by the take-over formula or the flag are dropped here unless
            // inactive lines are kept.
            if (!active && !keepInactive) continue;
            // Setup values "c" and "cb" together with a QC id on the line stop the explosion,
            // since creating QC orders is not handled here.
            if ((createsQcOrders == "c" || createsQcOrders == "cb") && HasText(master.QualityControlId))
                throw new ExplosionUnsupportedException($"operation {master.PositionId} of {routingCode} creates a QC order with the position (fert_qsanlage)");
            int newId;
            if (renumber)
            {
                lastId += step;
                newId = lastId;
            }
            else
            {
                newId = master.PositionId;
            }

            // The keys are assigned again after the column copy, so they hold these values
            // whatever columns the copy wrote.
            var operation = new WorkOrderRoutingDB { DocEntry = position.DocEntry, LineNumber = position.LineNumber, PosId = newId };
            ColumnCopier.Copy(master, operation);
            operation.DocEntry = position.DocEntry;
            operation.LineNumber = position.LineNumber;
            operation.ProjectUid = run.ProjectTaskUid;
            if (renumber) operation.PositionText = Text(newId);
            operation.PosId = newId;
            operation.OriginalPositionId = master.PositionId;
            run.Operations.Add(operation);
            // SortId is the 1-based place of the operation in the run's operation list, counted
            // after adding.
            operation.SortId = run.Operations.Count;
            operation.ResourceOptimization = FlagAt(master.Flags, 6);
            if (level.IsPhantom)
            {
                operation.PhantomAssemblyGroup = level.ItemCode;
                operation.PhantomAssemblyGroupPosition = level.OriginalPositionId;
                operation.PhantomAssemblyGroupQuantity = level.Quantity;
                // Phantom times are scaled by the level factor, so a ProcessTime of 5 with a
                // factor of 3 gives 15. This happens only when the factor is positive and
                // QuantityPerTime (null counts as 1) is positive; otherwise the copied times stay.
                if (level.Factor > 0 && (master.QuantityPerTime ?? 1) > 0)
                {
                    operation.PlannedRunTime = (master.ProcessTime ?? 0) * level.Factor;
                    operation.TeardownTime = (master.PostProcessTime ?? 0) * level.Factor;
                    operation.HandlingTime = (master.AuxiliaryTime ?? 0) * level.Factor;
                }
            }
            else
            {
                operation.PhantomAssemblyGroup = string.Empty;
            }

            var resourceCode = master.ResourceCode ?? string.Empty;
            var resource = await ResourceAsync(resourceCode, ct);
            // Rates carry over on the Run: when no resource is found, the rates of the previous
            // operation are used, and they are null if no earlier operation had any.
            if (resource != null) run.Rates = resource;
            var rates = run.Rates;
            // Both per-minute costs are divided and then rounded to 6 places; the setup, teardown,
            // handling and person costs are divided without rounding.
            operation.FullCostPerMinute = Rounded(rates?.FullCostProcessing, costDivisor);
            operation.MarginalCostPerMinute = Rounded(rates?.OverheadProcessing, costDivisor);
            operation.SetupCostGk = rates?.ProcessingOverhead is decimal spg ? spg / costDivisor : null;
            operation.SetupCostVk = rates?.ProcessingFullCost is decimal svg ? svg / costDivisor : null;
            operation.TeardownCostGk = rates?.PostProcessingOverhead is decimal tpg ? tpg / costDivisor : null;
            operation.TeardownCostVk = rates?.PostProcessingFullCost is decimal tvg ? tvg / costDivisor : null;
            operation.HandlingCostGk = rates?.AuxiliaryOverhead is decimal apg ? apg / costDivisor : null;
            operation.HandlingCostVk = rates?.AuxiliaryFullCost is decimal avg ? avg / costDivisor : null;
            operation.PersonCostGk = rates?.PersonalCostOverhead is decimal ppg ? ppg / costDivisor : null;
            operation.PersonCostVk = rates?.PersonalCostFullCost is decimal pvg ? pvg / costDivisor : null;
            operation.PersonCostActive = rates?.PersonalCostActive;
            operation.CostExtended = rates?.CostExtended;
            // An inactive resource does not stop the explosion, but it locks the work order and
            // adds a notice.
            if (rates?.Active == "N")
            {
                run.LocksWorkOrder = true;
                run.Notices.Add(new ExplosionNotice($"Resource {resourceCode.Trim()} : inactive", "ue_fert_ftpos_aufloesen.of_aufloesenapl"));
            }

            if (!string.IsNullOrEmpty(operation.Milestone))
            {
                var milestone = operation.Milestone;
                var days = await RememberAsync($"milestone:{milestone}", () => beasContext.Milestones.AsNoTracking()
                    .Where(m => m.Code == milestone).Select(m => m.DaysAfter).FirstOrDefaultAsync(ct));
                // The milestone date is today plus DaysAfter, set only when DaysAfter is positive.
                // A missing milestone code caches a null result.
                if ((days ?? 0) > 0) operation.MilestoneDate = DateTime.Today.AddDays(days!.Value);
            }

            (operation.TimeTypeGkPercent, operation.TimeTypeVkPercent) = await SurchargeAsync(master.TimeTypeId, operation.TimeTypeGkPercent, operation.TimeTypeVkPercent, ct);
            (operation.SetupTimeTypeGkPercent, operation.SetupTimeTypeVkPercent) = await SurchargeAsync(master.SetupTimeTypeId, operation.SetupTimeTypeGkPercent, operation.SetupTimeTypeVkPercent, ct);
            (operation.TeardownTimeTypeGkPercent, operation.TeardownTimeTypeVkPercent) = await SurchargeAsync(master.PostProcessTimeTypeId, operation.TeardownTimeTypeGkPercent, operation.TeardownTimeTypeVkPercent, ct);
            (operation.HandlingTimeTypeGkPercent, operation.HandlingTimeTypeVkPercent) = await SurchargeAsync(master.AuxiliaryTimeTypeId, operation.HandlingTimeTypeGkPercent, operation.HandlingTimeTypeVkPercent, ct);
            (operation.PersonTimeTypeGkPercent, operation.PersonTimeTypeVkPercent) = await SurchargeAsync(master.PersonnelTimeTypeId, operation.PersonTimeTypeGkPercent, operation.PersonTimeTypeVkPercent, ct);

            operation.ModifiedUser = run.CurrentUser;
            operation.ModifiedTimestamp = run.Now;
            operation.Active = active ? "J" : "N";
            operation.CreatedUser = run.CurrentUser;
            operation.CreatedTimestamp = run.Now;
            operation.Closed = false;
            // A QuantityPer of null or -1 and a TimePerQuantity of null or 0 fall back to the
            // setup defaults.
            if (operation.QuantityPer is null or -1) operation.QuantityPer = defaultPer;
            if ((operation.TimePerQuantity ?? 0) == 0) operation.TimePerQuantity = defaultTimePer;

            added.Add((master, operation));

            var tools = await CopyToolsAsync(run, level, operation,
                [.. masterTools.Where(tool => tool.PositionId == master.PositionId).OrderBy(tool => tool.ToolPositionId)],
                costDivisor, ct);
            run.Tools.AddRange(tools);
            // ToolOwners maps each copied tool back to the operation it belongs to.
            foreach (var tool in tools) run.ToolOwners[tool] = operation;
            // The tools are merged only when the merge adopts or adds the operation, which is
            // signalled by a non-null result.
            if (run.Merge?.AdoptOrAdd(operation, step, renumber) != null)
            {
                run.Merge.AdoptOrAddTools(operation, tools);
            }

            // When the id changed, materials linked to the old master id in the same BOM group and
            // operation group are pointed at the new id, and so are their adopted copies in the
            // merge.
            if (operation.PosId != master.PositionId)
            {
                foreach (var material in run.Materials.Where(material => run.Links.TryGetValue(material, out var link)
                    && link.BomGroup == level.BomGroup && link.OperationGroup == level.OperationGroup && link.PositionId == master.PositionId))
                {
                    material.OperationId = operation.PosId;
                    var adopted = run.Merge?.Find(material);
                    if (adopted is not null) adopted.OperationId = operation.PosId;
                }
            }
        }

        // References are translated after the loop so a master that is added later is still found.
        // A master that was skipped leaves the copied value unchanged.
        if (renumber)
        {
            foreach (var (master, operation) in added)
            {
                if (master.SlaveOpBelongsToMaster is int masterId
                    && added.FirstOrDefault(pair => pair.Master.PositionId == masterId).Position is { } ownerOperation)
                    operation.SlaveOpBelongsToMaster = ownerOperation.PosId;
            }
        }
    }

    /// <summary>
    /// Writes the tool's values over operation columns by column name, and only those values that
    /// are not null. The tool's yield is written after the definition's yield, so the tool's yield
    /// wins. The setup time fills both setup columns. The time type percents are written only
    /// together with a time type id.
    /// </summary>
    private static void ApplyLeadTimeTool(WorkOrderRoutingDB operation, WorkOrderRoutingTUPADB tool, ToolDB definition)
    {
        if (tool.SetupTime != null)
        {
            ColumnCopier.Set(operation, "TRAPLATZ", tool.SetupTime);
            ColumnCopier.Set(operation, "TR2APLATZ", tool.SetupTime);
        }

        if (tool.ProcessTime != null) ColumnCopier.Set(operation, "TEAPLATZ", tool.ProcessTime);
        if (tool.QuantityPer != null) ColumnCopier.Set(operation, "MENGE_JE", tool.QuantityPer);
        if (definition.Yield != null) ColumnCopier.Set(operation, "NUTZEN", definition.Yield);
        if (tool.Yield != null) ColumnCopier.Set(operation, "NUTZEN", tool.Yield);
        if (tool.Count != null) ColumnCopier.Set(operation, "ANZAHL", tool.Count);
        if (tool.QuantityTimePer != null) ColumnCopier.Set(operation, "MENGE_ZEITJE", tool.QuantityTimePer);
        if (!string.IsNullOrEmpty(tool.TimeTypeId))
        {
            ColumnCopier.Set(operation, "TIMETYPE_ID", tool.TimeTypeId);
            ColumnCopier.Set(operation, "TIMETYPE_GK_PZ", tool.TimeTypeGkPercent);
            ColumnCopier.Set(operation, "TIMETYPE_VK_PZ", tool.TimeTypeVkPercent);
        }
    }

    /// <summary>
    /// Reads formulas of the form code=bound1=bound2, where null counts as "J". For example,
    /// "K=100" is true for a quantity of 50, and "Z=10=20" is true for 20 because both ends are
    /// included. A missing or unparsable bound counts as 0, and any unknown code is true.
    /// </summary>
    private static bool TakenOver(string? activeFormula, decimal quantity)
    {
        var parts = (activeFormula ?? "J").Split('=');
        decimal Bound(int index) => parts.Length > index && decimal.TryParse(parts[index], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0m;
        return parts[0] switch
        {
            "N" => false,
            "K" => quantity < Bound(1),
            "G" => quantity > Bound(1),
            "Z" => quantity >= Bound(1) && quantity <= Bound(2),
            _ => true,
        };
    }

    /// <summary>
    /// The position is 1-based. A null string, a string that is too short or a non-digit at that
    /// place all give 0. For example, position 2 of "0102" gives 1.
    /// </summary>
    private static int FlagAt(string? flags, int position)
        => flags == null || flags.Length < position || !char.IsDigit(flags[position - 1]) ? 0 : flags[position - 1] - '0';

    /// <summary>
    /// A null rate stays null. For example, 12.3456789 divided by 1 gives 12.345679.
    /// </summary>
    private static decimal? Rounded(decimal? rate, int divisor)
        => rate is decimal r ? Math.Round(r / divisor, 6, MidpointRounding.AwayFromZero) : null;

    /// <summary>
    /// A null time type keeps the current percents. Lookups are cached per code, including "not
    /// found", which also keeps the current percents. A row that is found replaces both percents,
    /// even when its values are null.
    /// </summary>
    private async Task<(decimal? Gk, decimal? Vk)> SurchargeAsync(string? timeType, decimal? currentGk, decimal? currentVk, CancellationToken ct)
    {
        if (timeType == null) return (currentGk, currentVk);
        var lookup = await RememberAsync<(decimal? Gk, decimal? Vk)?>($"timetype:{timeType}", () => beasContext.TimeTypes.AsNoTracking()
            .Where(t => t.Code == timeType).Select(t => new { t.AdditionalCostGkPercent, t.AdditionalCostVkPercent })
            .FirstOrDefaultAsync(ct)
            .ContinueWith<(decimal? Gk, decimal? Vk)?>(task => task.Result is { } row ? (row.AdditionalCostGkPercent, row.AdditionalCostVkPercent) : null, CancellationToken.None));
        return lookup ?? (currentGk, currentVk);
    }

    /// <summary>
    /// Each operation except the last probes ids upward from its own PosId until no other operation
    /// on the same line uses that id, trying at most 200 candidates. The last operation is never
    /// moved; the earlier ones move away from it instead.
    /// </summary>
    private static void DeduplicateOperationIds(List<WorkOrderRoutingDB> operations)
    {
        var index = 0;
        while (index < operations.Count - 1)
        {
            var operation = operations[index];
            var candidate = operation.PosId;
            for (var attempt = 0; attempt < 200; attempt++, candidate++)
            {
                if (!operations.Where((other, position) => position != index && other.LineNumber == operation.LineNumber
                        && other.PosId == candidate).Any())
                    break;
            }
            operation.PosId = candidate;
            index++;
        }
    }
}
