/*
 * Explodes one work order position into sub-positions, materials, operations, parameters, tools
 * and notices. It first rejects unsupported setups, then builds a Run that holds the shared state
 * and a root Level for the top item, and passes both to ExplodeBomAsync. After that walk it tidies
 * IDs (unless merging), resolves links through phantoms and wraps the Run's collections in an
 * ExplosionResult. CopyToolsAsync turns the item routing's tool and resource rows into work order
 * rows for one operation.
 */
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemOperation;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders.Explosion;

internal sealed partial class PositionExploder
{
    /// <summary>
    /// Explodes one work order position: its whole bill of materials, routing and tools.
    /// Collective orders, variant positions, tool-timed routings and items with an end
    /// script are not supported.
    /// </summary>
    public async Task<ExplosionResult> ExplodeAsync(
        WorkOrderDB header,
        WorkOrderPositionDB position,
        string currentUser,
        DateTime now,
        Func<SubPositionSeed, CancellationToken, Task<WorkOrderPositionDB>> subPositionFactory,
        int lastLineNumber,
        CancellationToken ct,
        bool refresh = false,
        StructureRefresh? merge = null,
        List<ExplosionFormulaSite>? formulaSites = null)
    {
        // All rejections happen before the Run is built, so an unsupported position throws
        // ExplosionUnsupportedException and collects nothing.
        if (header.CollectiveOrder == 1)
            throw new ExplosionUnsupportedException("the work order is a collective order");
        if (position.VariantRoutingIndex > 0)
            throw new ExplosionUnsupportedException("the position carries a variant (VRI)");
        // A missing setting counts as "N"; only the exact value "J" rejects the position.
        if (Setting(await ReadSetupAsync("fert_wkz_wistime", ct), "N") == "J")
            throw new ExplosionUnsupportedException("routing times are taken from the tools (fert_wkz_wistime)");

        // A null item code becomes an empty string, which is also what the script check and item
        // lookup receive.
        var itemCode = (position.ItemCode ?? string.Empty).Trim();
        if (await HasScriptAsync(itemCode, "script-end", ct))
            throw new ExplosionUnsupportedException("item " + itemCode + " runs an end script");

        // ExpandAll asks ExpandsAllAsync only when the position flag is null; 1 means true and any
        // other number means false. On a refresh a null ProjectTaskUid stays null, otherwise it
        // becomes 0. Formulas are on for any modul_caft value except "N".
        var run = new Run
        {
            Header = header,
            Top = position,
            CurrentUser = currentUser,
            Now = now,
            SubPositionFactory = subPositionFactory,
            ExpandAll = position.AlwaysBreakdownSubassemblies is int always
                ? always == 1
                : await ExpandsAllAsync(header, ct),
            ProjectTaskUid = refresh ? position.ProjectTaskUid : (position.ProjectTaskUid ?? 0),
            Merge = merge,
            FormulasActive = Setting(await ReadSetupAsync("modul_caft", ct), "N") != "N",
            FormulaSites = formulaSites,
            LastLineNumber = lastLineNumber,
        };

        var item = await ItemAsync(itemCode, ct);
        var version = position.Version ?? string.Empty;
        // An empty position version falls back to the item's version, and stays empty if the item
        // is not found.
        if (version.Length == 0)
            version = item?.IVersionCode ?? string.Empty;
        var bomItemCode = position.StlItemCode ?? string.Empty;
        // A routing id is kept only when a BOM item code is present.
        var routingId = bomItemCode.Length > 0 ? position.RoutingId ?? string.Empty : string.Empty;
        var variant = position.ShortVariant ?? string.Empty;
        // The check is ordinal: "a" (97) sorts after "Z" (90) and becomes "A", an empty string
        // becomes "A", while "AB" falls between "A" and "Z" and is kept.
        if (string.CompareOrdinal(variant, "A") < 0 || string.CompareOrdinal(variant, "Z") > 0)
            variant = "A";
        // The position date wins over the header date, then today; the time part is dropped.
        var dueDate = (position.DeliveryDate ?? header.DeliveryDate ?? DateTime.Today).Date;
        // Null quantities count as zero, so 10 consumed plus 0.5 waste explodes 10.5.
        var quantity = (position.QuantityConsumption ?? 0m) + (position.QuantityWaste ?? 0m);

        // The root level sits one stage below the position, so a null Stage gives stage 1.
        await ExplodeBomAsync(
            run,
            new Level(position, itemCode, version, variant, bomItemCode, routingId, quantity, false, 1, 1m,
                string.Empty, 0, (short)(position.Stage.GetValueOrDefault() + 1), 0m, dueDate,
                run.GroupCounter, run.GroupCounter),
            0,
            ct);

        // With a merge, the IDs and tool PosIds are left exactly as the walk produced them.
        if (run.Merge == null)
        {
            DeduplicateMaterialIds(run.Materials);
            DeduplicateOperationIds(run.Operations);
            // Each tool reads its owner's PosId only after both deduplication passes have run.
            foreach (var (tool, owner) in run.ToolOwners)
                tool.PosId = owner.PosId;
        }

        // Phantom links are resolved in both the merge and non-merge cases.
        ResolveLinksThroughPhantoms(run);

        return new ExplosionResult(run.SubPositions, run.Materials, run.Operations, run.Parameters, run.LocksWorkOrder)
        {
            Tools = run.Tools,
            Notices = run.Notices,
        };
    }

    /// <summary>
    /// Copies the item routing's tools and resources onto a work order operation. Resources
    /// get their cost rates and surcharges; only the first active alternative resource stays
    /// active. Tools take their master columns and surcharges; only the first active
    /// lead-time tool stays active and sets the operation's lead time.
    /// </summary>
    private async Task<List<WorkOrderRoutingTUPADB>> CopyToolsAsync(
        Run run,
        Level level,
        WorkOrderRoutingDB operation,
        List<ItemRoutingTUPADB> masterTools,
        int costDivisor,
        CancellationToken ct)
    {
        // These flags are local to each call, so "first active" is counted per operation.
        var rows = new List<WorkOrderRoutingTUPADB>();
        var leadTimeToolTaken = false;
        var alternativeResourceTaken = false;

        foreach (var master in masterTools)
        {
            var row = new WorkOrderRoutingTUPADB();
            ColumnCopier.Copy(master, row);
            // The key columns are overwritten after the bulk copy so the row belongs to the work
            // order operation, not to the master row.
            row.DocEntry = operation.DocEntry;
            row.LineNumber = operation.LineNumber;
            row.PosId = operation.PosId;
            row.ToolPositionId = master.ToolPositionId;
            row.SortPosition = master.SortPosition;
            row.PosIdOriginal = master.PositionId;
            row.PhantomAssemblyGroup = level.IsPhantom ? level.ItemCode : string.Empty;
            row.PhantomAssemblyGroupPosition = level.IsPhantom ? level.OriginalPositionId : 0;
            row.CreatedUser = run.CurrentUser;
            row.ModifiedUser = run.CurrentUser;
            row.CreatedTimestamp = run.Now;
            row.ModifiedTimestamp = run.Now;
            // A null alternative becomes 0.
            row.Alternative = master.Alternative ?? 0;

            var code = master.ToolCode ?? string.Empty;
            // A null ResourceType counts as a tool ("W"); every other type takes the resource
            // branch.
            if ((row.ResourceType ?? "W") != "W")
            {
                var resource = await ResourceAsync(code, ct);
                // A missing resource gives zero cost rates.
                row.FullCostPerMinute = Rounded(resource?.FullCostProcessing ?? 0m, costDivisor);
                row.MarginalCostPerMinute = Rounded(resource?.OverheadProcessing ?? 0m, costDivisor);
                row.ApsView = resource?.ApsView;
                row.CapacityPlanning = resource?.CapacityPlanning;
                (row.TimeTypeGkPercent, row.TimeTypeVkPercent) =
                    await SurchargeAsync(row.TimeTypeId, row.TimeTypeGkPercent, row.TimeTypeVkPercent, ct);

                // Only type "A" rows are limited to one active alternative; other resource types
                // keep the Active value they copied.
                if ((row.ResourceType ?? "W") == "A")
                {
                    row.Active = master.Active ?? 0;
                    // With three active alternative rows, the first stays active and the second
                    // and third are set to 0.
                    if (master.Alternative == 1 && row.Active == 1)
                    {
                        if (alternativeResourceTaken)
                            row.Active = 0;
                        alternativeResourceTaken = true;
                    }
                }
            }
            else
            {
                // Tool masters are fetched through RememberAsync under the key "tool:" plus the
                // code.
                var tool = await RememberAsync("tool:" + code, () => ToolAsync(code, ct));
                if (tool != null)
                {
                    foreach (var (from, to) in ToolMasterColumns)
                        ColumnCopier.CopyColumn(tool, from, row, to);

                    (row.KTimeTypeGkPercent, row.KTimeTypeVkPercent) =
                        await SurchargeAsync(tool.KTimeTypeId, row.KTimeTypeGkPercent, row.KTimeTypeVkPercent, ct);
                    (row.WTimeTypeGkPercent, row.WTimeTypeVkPercent) =
                        await SurchargeAsync(tool.WTimeTypeId, row.WTimeTypeGkPercent, row.WTimeTypeVkPercent, ct);

                    // DeterminedTime 1 marks a lead-time tool. Of these, only the first whose tool
                    // and master row are both active stays active and sets the operation's lead
                    // time through ApplyLeadTimeTool.
                    if (tool.DeterminedTime == 1)
                    {
                        // Example: T1 has an inactive tool and gets 0; T2 has both active, gets 1
                        // and sets the lead time; T3 gets 0. An active tool on an inactive master
                        // row does not set the flag, so a later tool can still win.
                        if (leadTimeToolTaken || tool.Active == 0)
                        {
                            row.Active = 0;
                        }
                        else if (tool.Active == 1 && master.Active == 1)
                        {
                            leadTimeToolTaken = true;
                            row.Active = 1;
                            ApplyLeadTimeTool(operation, row, tool);
                        }
                        else
                        {
                            row.Active = 0;
                        }
                    }
                    else
                    {
                        // An inactive tool forces 0; otherwise the master's Active is copied,
                        // including null.
                        row.Active = tool.Active == 1 ? master.Active : 0;
                    }
                }
            }

            // When no tool master is found, the row is still added with only the values copied
            // from the routing.
            rows.Add(row);
        }

        return rows;
    }
}
