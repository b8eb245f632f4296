using BeasBusiness.Data;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Text.Json;
using BeasBusiness.Others.Audit;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// Reads and writes work order positions.
/// </summary>
public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// Builds the sub-assembly position for one seed. Its warehouse, QC
    /// plan, calculation schema with its WIP/variance accounts, and item
    /// account depend only on the seed's consumption shape, so they are
    /// resolved once per shape and memoised for the rest of the request.
    /// </summary>
    private async Task<WorkOrderPositionDB> BuildSubAssemblyPositionAsync(
        WorkOrderDB header, SubPositionSeed seed, CancellationToken ct)
    {
        var position = await PositionExploder.BuildSubPositionAsync(seed, ct);

        var itemCode = seed.Item.ItemCode.Trim();
        var customer = (header.CustomerId ?? "").Trim();
        var project = (position.Project ?? "").Trim();
        // The key includes the position's DocEntry, so memoised defaults never carry across work
        // orders. Blank and null from-warehouse or project give the same key, because both are
        // trimmed to "" first.
        var key = (
            position.DocEntry,
            itemCode,
            (seed.FromWarehouse ?? "").Trim(),
            seed.Version,
            position.QuantityConsumption ?? 0m,
            project);

        // Built once, not once per read: a scenario rebuilds many
        // identical copies of one assembly. Two seeds on one letter
        // still can consume different components, so the key is the
        // whole consumption shape, not (item, version, fromWarehouse).
        if (!subAssemblyDefaults.TryGetValue(key, out var defaults))
        {
            var warehouse = await ResolveSubAssemblyWarehouseAsync(
                seed.Item, (seed.FromWarehouse ?? "").Trim(), customer, project, ct);

            // QC inspection plan by (item, customer, quantity, version).
            var qcPlan = await WorkOrderQcInspectionPlan.FindAsync(
                beasContext, itemCode, customer,
                position.QuantityConsumption ?? 0m, seed.Version, ct);

            // This dto exists only so ResolveCalculationSchemaAsync and ApplyWipAccountsAsync can
            // fill SchemaId and the WIP and variance accounts. It is never saved.
            var temp = new WorkOrderPositionDto
            {
                DocEntry = position.DocEntry,
                LineNumber = position.LineNumber,
                ItemCode = itemCode,
                WarehouseCode = warehouse
            };
            await ResolveCalculationSchemaAsync(
                temp, position.DocEntry,
                seed.Item.CalculationSchemaCode, refuse: false, ct);

            await ApplyWipAccountsAsync(temp, seed.Item.SetGlAccountsBy, seed.Item.ItemsGroupCode, ct);

            // Company setup "ktobzugang": unset or "IncreasAc" sets the
            // item account on the sub-position, resolved for the item
            // and its warehouse.
            string? itemAccount = null;
            bool setsItemAccount = false;
            var ktoZugang = (await ReadCompanySetupAsync("ktobzugang", ct))?.Trim() ?? "";
            // The setup value is compared trimmed and case-insensitively, so "increasac" also sets
            // the item account. Any other non-empty value turns the item account off for every
            // position with this key.
            if (ktoZugang.Length == 0 || string.Equals(ktoZugang, "IncreasAc",
                    StringComparison.OrdinalIgnoreCase))
            {
                setsItemAccount = true;
                itemAccount = await WorkOrderWipAccounts.ResolveItemAccountAsync(
                    beasContext, itemCode, warehouse,
                    seed.Item.SetGlAccountsBy, ct);
            }

            // The memo keeps the schema and accounts that the probe dto took on, not the dto
            // itself. A second seed with the same key reuses them without any further database
            // reads.
            defaults = new SubAssemblyDefaults(warehouse, qcPlan, temp.SchemaId, temp.AccountWip,
                temp.AccountVariance, setsItemAccount, itemAccount);
            subAssemblyDefaults[key] = defaults;
        }

        position.WarehouseCode = defaults.Warehouse;
        // An empty QC plan leaves whatever BuildSubPositionAsync already put on the position.
        // Schema and accounts below are always overwritten, even with null.
        if (defaults.QcPlan.Length > 0)
        {
            position.QcInspectionPlanId = defaults.QcPlan;
        }

        position.SchemaId = defaults.SchemaId;
        position.AccountWip = defaults.AccountWip;
        position.AccountVariance = defaults.AccountVariance;
        // When the company setup does not set the item account, the position keeps the account it
        // was built with, instead of being set to null.
        if (defaults.SetsItemAccount)
        {
            position.AccountItem = defaults.ItemAccount;
        }

        return position;
    }

    private async Task<string> ResolveSubAssemblyWarehouseAsync(
        Models.Item.ItemDB item, string? fromWarehouse, string customer, string project,
        CancellationToken ct)
    {
        var itemCode = item.ItemCode.Trim();
        var setupWarehouse = await ReadCompanySetupAsync("mw_fertzugangwhscode", ct);
        var warehouse = setupWarehouse?.Trim() ?? "";
        var itemWarehouse = item.DefaultWarehouse?.Trim() ?? "";

        // Warehouse rule with prefix "WOSUB", by the item's own
        // (matcode, warehouse).
        var rule = await WorkOrderWarehouseRule.FindAsync(
            beasContext,
            new WarehouseRuleQuestion(
                DocType: "WOSUB",
                ItemCode: itemCode,
                RuleGroup: item.WareHouseRuleCode?.Trim() ?? "",
                Warehouse: itemWarehouse,
                FromWarehouse: fromWarehouse,
                Customer: customer,
                Project: project,
                ExcludeOnlyQc: false),
            ct);
        if (rule is not null)
        {
            return rule.Warehouse;
        }

        // Falls back to the company setup's warehouse, the item's own
        // warehouse, the from-warehouse, and finally the first
        // warehouse by WhsCode.
        return FirstNonBlank(
                warehouse,
                itemWarehouse,
                fromWarehouse)
            ?? (await beasContext.Warehouses
                .AsNoTracking()
                .OrderBy(w => w.WhsCode)
                .Select(w => w.WhsCode)
                .FirstOrDefaultAsync(ct))?.Trim()
            ?? "";
    }

    private IExplosionLookups ExplosionLookups()
    {
        // Memoised on the first call, so every explosion in this instance shares one lookup,
        // including the no-op fallback.
        if (explosionLookups is not null)
        {
            return explosionLookups;
        }

        try
        {
            var systemSettings = services?.GetService(typeof(ISystemSettingsRepository))
                as ISystemSettingsRepository;
            var units = services?.GetService(typeof(IUnitsOfMeasureRepository))
                as IUnitsOfMeasureRepository;
            var sapPrices = services?.GetService(typeof(Others.Shared.Sap.ISapItemPriceService))
                as Others.Shared.Sap.ISapItemPriceService;
            // Without settings or units the lookups fall back to the no-op version, and in that
            // case no warning is logged. Only a missing price service is tolerated, since it is
            // passed through as possibly null.
            if (systemSettings is not null && units is not null)
            {
                return explosionLookups = new BeasBusiness.Others.WorkOrders.Explosion.CachedExplosionLookups(
                    new BeasBusiness.Others.WorkOrders.Explosion.ExplosionLookups(
                        beasContext, systemSettings, units, sapPrices));
            }
        }
        catch (InvalidOperationException ex)
        {
            logger.LogWarning(
                ex,
                "The explosion's price and unit services cannot be built here; "
                + "BOM lines are written without price and unit conversion.");
        }

        return explosionLookups = new BeasBusiness.Others.WorkOrders.Explosion.NoExplosionLookups();
    }

    /// <summary>
    /// A throwaway positions value carrying only what the explosion
    /// reads: the key, the item and its selection values, for a
    /// configuration that does not exist as a row yet.
    /// </summary>
    private static WorkOrderPositionDB ExplosionProbe(int docEntry, WorkOrderPositionDto dto)
        => new()
        {
            DocEntry = docEntry,
            LineNumber = 0,
            ItemCode = dto.ItemCode,
            Version = dto.Version,
            ShortVariant = dto.ShortVariant,
            VariantRoutingIndex = dto.VariantRoutingIndex,
            StlItemCode = dto.StlItemCode,
            RoutingId = dto.RoutingId,
            DeliveryDate = dto.DeliveryDate,
            QuantityConsumption = dto.QuantityConsumption,
            QuantityWaste = dto.QuantityWaste,
        };

    private async Task<WorkOrderPositionDto> CreateViaLegacyExplosionAsync(
        int docEntry, WorkOrderPositionDto dto, DateTime? headerDeliveryDate, string? currentUser, CancellationToken ct)
    {
        // The line number is chosen here and sent to the legacy endpoint. The row is then looked
        // up by that same pair, so the endpoint has to keep the number it is given.
        var lineNumber = await NextLineNumberAsync(docEntry, ct);

        // The legacy WorkorderPos endpoint creates the row; the typed
        // fields are then applied to it before SaveChanges.
        var body = new Dictionary<string, object?>
        {
            ["DocEntry"] = docEntry,
            ["LineNumber"] = lineNumber,
            ["ItemCode"] = dto.ItemCode,
            ["Quantity"] = dto.QuantityConsumption ?? dto.QuantityPlanned ?? 0m,
        };

        // The position's own delivery date wins; the header's is the
        // fallback.
        var deliveryDate = dto.DeliveryDate ?? headerDeliveryDate;
        if (deliveryDate.HasValue)
        {
            // Sent as a date only, so any time of day is dropped in the request. The full value is
            // still written to the row below.
            body["DeliveryDate"] = deliveryDate.Value.ToString("yyyy-MM-dd");
        }

        if (!string.IsNullOrWhiteSpace(dto.WarehouseCode))
        {
            body["WhsCode"] = dto.WarehouseCode;
        }

        var jsonBody = JsonSerializer.Serialize(body);
        using var content = new StringContent(jsonBody, global::System.Text.Encoding.UTF8, "application/json");

        var response = await legacyApiClient.PostAsync(
            "/odata4/v1/WorkorderPos", content, ct);
        var responseBody = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
        {
            // The error text taken from the response body is used when one can be read; otherwise
            // the raw body is passed on.
            var message = LegacyFunctionResponse.ExtractErrorMessage(responseBody) ?? responseBody;
            throw new RenrizaOperationException($"RENRIZA Error: {message}", (int)response.StatusCode);
        }

        // If no row appears after a success status, that is reported as 502, because the endpoint
        // said it worked but produced nothing.
        var created = await beasContext.WorkOrdersPositions.FirstOrDefaultAsync(
            p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct);
        if (created is null)
        {
            throw new RenrizaOperationException(
                $"Legacy WorkorderPos call succeeded but no new position for item '{dto.ItemCode}' appeared on work order {docEntry}.",
                502);
        }

        var entityKey = JsonSerializer.Serialize(new { DocEntry = docEntry, LineNumber = lineNumber });
        // The created event goes out before the typed fields are saved. A failure in
        // ApplyTypedFields or SaveChanges leaves the event published and the row holding only what
        // the endpoint wrote.
        await webhookPublisher.PublishAsync(
            "workorderpositions.created",
            entityKey,
            new WebhookEventData(
                Entity: ChangeLogOrigin,
                Operation: "created",
                Key: entityKey));

        ApplyTypedFields(created, dto, await ResolveProjectTaskUidAsync(dto.Project, dto.ProjectTask),
            deliveryDate, currentUser);

        // Audit is suppressed for this save; the audit pair is set in ApplyTypedFields instead.
        using (AuditInterceptor.Suppress())
        {
            await beasContext.SaveChangesAsync(ct);
        }
        return await ReadPositionAsync(docEntry, lineNumber);
    }

    /// <summary>
    /// Sets the typed fields on a just created row from the request,
    /// keeping the row's own values where the request leaves the
    /// optional ones empty, and sets the modified-* audit pair last so
    /// nothing overwrites "now".
    /// </summary>
    private static void ApplyTypedFields(
        WorkOrderPositionDB db, WorkOrderPositionDto dto, int? projectTaskUid,
        DateTime? deliveryDate, string? currentUser)
    {
        // These fields are copied as they stand, so a null in the request clears the value the
        // endpoint wrote. Only the fields that use ?? keep the row's own value.
        db.MatchCode = dto.MatchCode;
        db.Din = dto.Din;
        db.RevisionLevel = dto.RevisionLevel;
        db.BatchId = dto.BatchId;
        db.AdditionalText = dto.AdditionalText;
        db.RawMaterialId = dto.RawMaterialId;
        db.StatusId = dto.StatusId ?? db.StatusId;
        db.SortOrder = dto.SortOrder ?? db.SortOrder;
        db.BranchId = dto.BranchId ?? db.BranchId;
        db.QcInspectionPlanId = dto.QcInspectionPlanId ?? db.QcInspectionPlanId;
        db.SalesPrice = dto.SalesPrice ?? db.SalesPrice;
        db.SchemaId = dto.SchemaId ?? db.SchemaId;
        // Accounts are trimmed, but a whitespace-only account still becomes "" and is not treated
        // as unset.
        db.AccountWip = dto.AccountWip?.Trim() ?? db.AccountWip;
        db.AccountVariance = dto.AccountVariance?.Trim() ?? db.AccountVariance;
        db.StartStructureDate = dto.StartStructureDate;
        db.StartDatePlanned = dto.StartDatePlanned;
        db.StartDate = dto.StartDate;
        db.EndDate = dto.EndDate;
        db.DeliveryDate = deliveryDate;
        db.Project = dto.Project;
        db.ProjectTaskUid = projectTaskUid;
        // PrintFlag is stored as "J" or "N".
        db.PrintFlag = dto.PrintFlag ? "J" : "N";
        db.PrintDate = dto.PrintDate;

        // Flags the request leaves unset default to on.
        db.Confirmed = dto.Approved != false ? 1 : 0;
        db.CanModifyWo = dto.AllowChanges != false ? 1 : 0;
        db.StartCapacityPlanning = dto.CapacityPlanning != false ? 1 : 0;
        db.StartDisposition = dto.MaterialPlanning != false ? 1 : 0;
        db.StartBooking = dto.StartBooking != false ? 1 : 0;
        db.StartTimeRequest = dto.StartTimeRequest != false ? 1 : 0;

        db.UDF1 = dto.UDF1;
        db.UDF2 = dto.UDF2;
        db.UDF3 = dto.UDF3;
        db.UDF4 = dto.UDF4;
        db.UDF5 = dto.UDF5;
        db.UDF6 = dto.UDF6;
        db.UDF7 = dto.UDF7;
        db.UDF8 = dto.UDF8;
        db.UDF9 = dto.UDF9;
        db.UDF10 = dto.UDF10;
        db.UDF11 = dto.UDF11;
        db.UDF12 = dto.UDF12;
        db.UDF13 = dto.UDF13;
        db.UDF14 = dto.UDF14;
        db.UDF15 = dto.UDF15;

        // Local time, not UTC.
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;
    }

    /// <summary>
    /// The explosion spine of a position: the position plus every
    /// sub-position reachable through ParentLineNumber, breadth first
    /// from the position itself, parents before children.
    /// </summary>
    private async Task<List<int>> CollectPositionAndSubassembliesAsync(
        int docEntry, int lineNumber, CancellationToken ct)
    {
        // One scan; the children map keeps the walk itself off the
        // database.
        var pairs = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.DocEntry == docEntry)
            .Select(p => new { p.LineNumber, p.ParentLineNumber })
            .ToListAsync(ct);
        // Only rows with a parent become map entries; a line with no children has no key, so
        // TryGetValue falsely ends the walk there. Child order within a parent follows the scan
        // order of the query, which has no OrderBy.
        var children = pairs
            .Where(p => p.ParentLineNumber != null)
            .GroupBy(p => p.ParentLineNumber!.Value)
            .ToDictionary(g => g.Key, g => g.Select(p => p.LineNumber).ToList());

        var spine = new List<int>();
        var seen = new HashSet<int>();
        var pending = new Queue<int>([lineNumber]);
        while (pending.Count > 0)
        {
            var current = pending.Dequeue();
            // The seen set keeps a ParentLineNumber cycle or a line reached twice from looping
            // forever or appearing twice in the spine. The start line is always the first entry,
            // even when no row with that number exists.
            if (!seen.Add(current))
            {
                continue; // already collected
            }

            spine.Add(current);
            if (children.TryGetValue(current, out var subs))
            {
                foreach (var sub in subs)
                {
                    pending.Enqueue(sub);
                }
            }
        }

        return spine;
    }

    #region DeleteStructureRowsAsync

    /// <summary>
    /// Deletes the structure rows of the given lines of a work order:
    /// tool plans, resource allocations, pools, planning links,
    /// plannings, routings, materials and reservations.
    /// </summary>
    private async Task DeleteStructureRowsAsync(
        int docEntry, List<int> lines, CancellationToken ct)
    {
        // Each ExecuteDeleteAsync runs straight against the database outside the change tracker
        // and SaveChanges, and nothing here wraps them in a transaction. If one fails partway, the
        // deletes before it stay done. An empty line list deletes nothing.
        await beasContext.WorkOrderRoutingTools
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        // Allocations use DocumentId and DocumentPositionId instead of DocEntry and LineNumber.
        // Rows with no position are left alone.
        await beasContext.ResourceAllocations
            .Where(x => x.DocumentId == docEntry
                        && x.DocumentPositionId != null
                        && lines.Contains(x.DocumentPositionId.Value))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderPools
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderPlanningLinks
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderPlannings
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderRoutings
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);
        await beasContext.WorkOrderMaterials
            .Where(x => x.DocEntry == docEntry && lines.Contains(x.LineNumber))
            .ExecuteDeleteAsync(ct);

        // Reservations are keyed on the base document and its line.
        await beasContext.Reservations
            .Where(x => x.BaseType == ReservationWorkOrderBaseType
                        && x.BaseDocEntry == docEntry
                        && x.BaseLineNum != null
                        && lines.Contains(x.BaseLineNum.Value))
            .ExecuteDeleteAsync(ct);
    }
    #endregion
}
