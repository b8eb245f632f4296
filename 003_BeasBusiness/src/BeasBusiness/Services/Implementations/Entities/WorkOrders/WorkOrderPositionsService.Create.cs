/*
 * Creates one work order position together with its exploded structure. Input is checked first,
 * item defaults are filled in, and the warehouse is verified against the item when continuous
 * inventory is on. If the local exploder reports the position unsupported, creation goes to the
 * legacy explosion. Otherwise the position, its sub-positions, parameters, tools, materials and
 * operations are inserted in one serializable transaction on relational databases, and the
 * header's item code is synced. After the commit come protocol notices, a follow-up call and
 * capacity planning. All helpers share beasContext.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// Work order positions.
/// </summary>
public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    // When the Continuous inventory switch is on, the position's warehouse must be a registered,
    // unlocked stock location for the (inventory) item.
    private async Task EnsureWarehouseAvailableForItemAsync(string itemCode, string warehouseCode, CancellationToken ct)
    {
        // A blank item or warehouse code skips the check entirely; nothing is thrown.
        if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
        {
            return;
        }

        // Reads the ContinuousInventory flag of the first company info row; with no row the
        // default value goes to ContinuousInventory.IsOn.
        var inventoryOn = await beasContext.CompanyInfo.AsNoTracking()
            .Select(c => c.ContinuousInventory)
            .FirstOrDefaultAsync(ct);
        if (!ContinuousInventory.IsOn(inventoryOn))
        {
            return;
        }

        // The given codes are trimmed before the queries, while the stored codes are compared as
        // they are.
        var item = itemCode.Trim();
        var warehouse = warehouseCode.Trim();
        var inventoryItem = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == item)
            .Select(i => i.InventoryItem)
            .FirstOrDefaultAsync(ct);
        // An unknown item code also yields null here, so it skips the warehouse check too.
        if (inventoryItem?.Trim() != "Y")
        {
            return; // Non-inventory items carry no warehouse list.
        }

        // A warehouse is valid only if an item-warehouse row exists for this exact item and
        // warehouse and its Locked value is exactly "N".
        var valid = await beasContext.ItemWarehouses.AsNoTracking()
            .AnyAsync(w => w.ItemCode == item && w.WhsCode == warehouse && w.Locked == "N", ct);
        if (!valid)
        {
            // Surfaces as a 400 response status.
            throw new RenrizaOperationException(
                $"Warehouse '{warehouse}' does not exist, is locked, or is not available for item '{item}'.",
                Microsoft.AspNetCore.Http.StatusCodes.Status400BadRequest);
        }
    }

    /// <summary>
    /// The current value wins unless it is null or empty; a whitespace-only current value is kept.
    /// The result is cut to maxLength, e.g. current "" with fromItem "ABCDEF" and maxLength 4 gives
    /// "ABCD".
    /// </summary>
    private static string? Coalesce(string? current, string? fromItem, int maxLength)
    {
        var value = string.IsNullOrEmpty(current) ? fromItem : current;
        return value == null || value.Length <= maxLength ? value : value[..maxLength];
    }

    /// <summary>
    /// Resolves the position's calculation schema; a blank schema falls back to the default.
    /// Stock-managed items with standard-cost valuation use their last batch valuation instead.
    /// </summary>
    private async Task ResolveCalculationSchemaAsync(WorkOrderPositionDto dto, int? docEntry, string? itemSchema, bool refuse, CancellationToken ct)
    {
        // The standard-cost path takes precedence over any schema already in the dto and may
        // overwrite it.
        if (await IsStandardCostedInventoryItemAsync(dto.ItemCode, ct))
        {
            await ApplyStandardCostSchemaAsync(dto, docEntry, refuse, ct);
            // This returns even when no standard-cost schema was applied (refuse false), so a
            // blank SchemaId then stays blank and never reaches the default fallback below.
            return;
        }

        if (string.IsNullOrWhiteSpace(dto.SchemaId))
        {
            // Only a blank schema is replaced; an explicit schema is kept as given.
            dto.SchemaId = await DefaultCalculationSchemaAsync(itemSchema, ct);
        }
    }

    private async Task<bool> IsStandardCostedInventoryItemAsync(string itemCode, CancellationToken ct)
    {
        var evaluation = await ReadCompanySetupAsync("fert_bbewertung", ct);
        // The company setup value must trim and upper-case to "Z"; a missing value counts as ""
        // and fails.
        if ((evaluation?.Trim() ?? "").ToUpperInvariant() != "Z")
        {
            return false; // Only standard cost valuation uses the last batch calculation.
        }

        var inventoryItem = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => i.InventoryItem)
            .FirstOrDefaultAsync(ct);
        // Same "Y" test for inventory items as in the warehouse check; an unknown item gives
        // false.
        return inventoryItem?.Trim() == "Y";
    }

    private async Task ApplyStandardCostSchemaAsync(WorkOrderPositionDto dto, int? docEntry, bool refuse, CancellationToken ct)
    {
        var itemCode = dto.ItemCode;

        var runSetting = await ReadCompanySetupAsync("bkstandardcost", ct);
        // A missing or non-numeric setting becomes run 0, which is then matched against the batch
        // header Id.
        var run = int.TryParse(runSetting?.Trim(), out var runValue) ? runValue : 0;
        // Picks the item's type "B" calculation price with the highest Nr among those belonging to
        // the batch calculation header of that run.
        var lastPrice = await (
                from c in beasContext.CalculationPrices.AsNoTracking()
                join h in beasContext.BatchCalculationHeaders.AsNoTracking().Where(h => h.Id == run)
                    on c.HeaderId equals h.HeaderId
                where c.ItemCode == itemCode && c.Type == "B"
                orderby c.Nr descending
                select c)
            .FirstOrDefaultAsync(ct);

        var maxDaysSetting = await ReadCompanySetupAsync("fert_stdcostold", ct);
        // Age limit in days, 40 when the setting is missing or not numeric.
        var maxDays = int.TryParse(maxDaysSetting?.Trim(), out var maxDaysValue) ? maxDaysValue : 40;
        var workOrder = docEntry?.ToString(CultureInfo.InvariantCulture) ?? "";
        // A price dated 50 days ago with a limit of 40 is stale (50 > 40); exactly 40 days is not.
        // A price without a calculation date never counts as stale.
        var stale =
            lastPrice?.CalculationDate is { } priced && (DateTime.Today - priced.Date).TotalDays > maxDays;
        // With refuse false, a missing, schema-less or stale valuation is silently skipped and the
        // dto keeps its own values.
        if (lastPrice == null || string.IsNullOrWhiteSpace(lastPrice.SchemaId) || stale)
        {
            if (refuse)
            {
                throw new ValidationException(
                    $"Standard cost valuation: the item's last valuation (batch calculation) is too old " +
                    $"or does not exist, or has no calculation schema. Work order {workOrder}, item {itemCode} cannot be created.");
            }

            return;
        }

        // Both values are set before the schema-row check, so with refuse false the dto keeps them
        // even when that check fails.
        dto.StandardCostId = lastPrice.Nr;
        dto.SchemaId = lastPrice.SchemaId.Trim();

        var lastNr = lastPrice.Nr;
        // The query runs in every case, but only a refusing caller gets an error.
        if (!await beasContext.CalculationPriceSchemas.AsNoTracking().AnyAsync(x => x.Nr == lastNr, ct) && refuse)
        {
            throw new ValidationException(
                $"Standard cost valuation: the item's last valuation was made with an older beas version. " +
                $"Please run a new valuation in the batch calculation. Work order {workOrder}, item {itemCode} cannot be created.");
        }
    }

    /// <summary>
    /// Order of choice: the kalk_bschema setting, then the item's own schema, then the kalk_schema
    /// setting, handed to FirstNonBlank together with DefaultCalculationSchema.
    /// </summary>
    private async Task<string> DefaultCalculationSchemaAsync(string? itemSchema, CancellationToken ct)
    {
        var boundSchema = (await ReadCompanySetupAsync("kalk_bschema", ct))?.Trim();
        if (string.IsNullOrEmpty(boundSchema))
        {
            boundSchema = itemSchema?.Trim();
        }
        if (!string.IsNullOrEmpty(boundSchema))
        {
            return boundSchema;
        }

        var raw = await ReadCompanySetupAsync("kalk_schema", ct);

        var configured = FirstNonBlank(raw?.Trim(), DefaultCalculationSchema);
        var configuredExists = await beasContext.CalculationSchemas.AsNoTracking()
            .AnyAsync(x => x.Code == configured, ct);
        // If the configured code has no CalculationSchemas row, DefaultCalculationSchema is used
        // when it exists; otherwise the configured code is returned even though no row exists for
        // it.
        if (!configuredExists)
        {
            var stdExists = await beasContext.CalculationSchemas.AsNoTracking()
                .AnyAsync(x => x.Code == DefaultCalculationSchema, ct);
            if (stdExists)
            {
                return DefaultCalculationSchema;
            }
        }

        return configured;
    }

    public async Task<WorkOrderPositionDto> CreateAsync(int docEntry, WorkOrderPositionDto dto, string currentUser, CancellationToken ct = default)
    {
        // The header is loaded tracked because its Locked flag may be changed and saved later in
        // this method.
        var header = await beasContext.WorkOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
            ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);

        if (string.IsNullOrWhiteSpace(dto.ItemCode))
        {
            throw FieldValidationException.Required(nameof(WorkOrderPositionDto.ItemCode));
        }
        EnsureNotNegative(dto.QuantityConsumption, "Qty. to produce");
        EnsureNotNegative(dto.QuantityPlanned, "Qty. planned");
        EnsureNotNegative(dto.QuantityOrdered, "Qty. ordered");
        // A work order position always carries a quantity to produce.
        if (dto.QuantityConsumption is null)
        {
            // Quantity to produce is mandatory, while planned and ordered quantities may be left
            // empty and are derived below.
            throw FieldValidationException.Required(nameof(WorkOrderPositionDto.QuantityConsumption));
        }

        // The returned dto replaces the input, so the warehouse check and everything after it see
        // the defaulted values.
        dto = await ApplyItemDefaultsAsync(dto, docEntry, refuseSchema: true, ct);
        await EnsureWarehouseAvailableForItemAsync(dto.ItemCode, dto.WarehouseCode, ct);

        var exploder = new PositionExploder(beasContext, ExplosionLookups());

        // A position the local exploder cannot handle is exploded by the legacy service.
        var unsupportedReason = await exploder.FindUnsupportedAsync(header, ExplosionProbe(docEntry, dto), ct);
        // The legacy path skips the local transaction, numbering and post-commit steps of this
        // method.
        if (unsupportedReason != null)
        {
            logger.LogInformation(
                "Work order {DocEntry}: position for item {ItemCode} is exploded by the legacy service: {Reason}",
                docEntry, dto.ItemCode, unsupportedReason);
            // The legacy explosion runs only when nothing still waits for an answer.
            await EnsureLegacyCreateAsksNothingAsync(header, dto, ct);
            var created = await CreateViaLegacyExplosionAsync(docEntry, dto, header.DeliveryDate, currentUser, ct);
            // Document entries are written to the row afterwards, as a separate save.
            return await WriteCreatedDocumentsAsync(created, dto.DocumentEntries, ct);
        }

        // Non-relational providers get no transaction; tx is then null and each SaveChanges stands
        // alone.
        var useTx = beasContext.Database.IsRelational();
        // Serializable isolation keeps the line number read below and the inserts that use it in
        // one unit. Leaving the using scope without a commit rolls the transaction back.
        await using var tx = useTx
            ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable, ct)
            : null;

        var lineNumber = await NextLineNumberAsync(docEntry, ct);
        // A planned quantity of null or 0 falls back to the quantity to produce, e.g. planned 0
        // and consumption 5 give 5; ordered then defaults to that same 5.
        var plannedQuantity = dto.QuantityPlanned is not (null or 0) ? dto.QuantityPlanned.Value : dto.QuantityConsumption.Value;
        // One timestamp serves as the created and modified time and is passed to the explosion.
        var now = DateTime.Now;

        // Boolean dto flags are stored as 1/0, the print flag as "J"/"N"; Documents stays null
        // without entries.
        var position = new WorkOrderPositionDB
        {
            DocEntry = docEntry,
            LineNumber = lineNumber,
            Barcode = WorkOrderPositionBarcode.Generate(docEntry, lineNumber),
            ItemCode = dto.ItemCode,
            ItemName = dto.ItemName,
            Version = dto.Version,
            ShortVariant = dto.ShortVariant,
            Configuration = dto.Configuration,
            VariantRoutingIndex = dto.VariantRoutingIndex,
            QuantityPlanned = plannedQuantity,
            QuantityOrdered = dto.QuantityOrdered ?? plannedQuantity,
            QuantityMade = 0,
            QuantityConsumption = dto.QuantityConsumption,
            QuantityWaste = dto.QuantityWaste,
            UnitConversionFactor = dto.UnitConversionFactor,
            UnitOfMeasureCode = dto.UnitOfMeasure,
            StockUnitOfMeasureCode = dto.StockUnitOfMeasure,
            WarehouseCode = dto.WarehouseCode,
            StatusId = dto.StatusId,
            StartStructureDate = dto.StartStructureDate,
            StartDatePlanned = dto.StartDatePlanned,
            StartDate = dto.StartDate,
            EndDate = dto.EndDate,
            DeliveryDate = dto.DeliveryDate,
            AdditionalText = dto.AdditionalText,
            RevisionLevel = dto.RevisionLevel,
            RoutingId = dto.RoutingId,
            StlItemCode = dto.StlItemCode,
            SalesPrice = dto.SalesPrice,
            StandardCostId = dto.StandardCostId,
            DrawingNumber = dto.DrawingNumber,
            RawMaterialId = dto.RawMaterialId,
            MatchCode = dto.MatchCode,
            Din = dto.Din,
            Project = dto.Project,
            ProjectTaskUid = await ResolveProjectTaskUidAsync(dto.Project, dto.ProjectTask),
            BranchId = dto.BranchId,
            QcInspectionPlanId = dto.QcInspectionPlanId,
            SchemaId = dto.SchemaId,
            AccountWip = dto.AccountWip,
            AccountVariance = dto.AccountVariance,
            BatchId = dto.BatchId,
            SortOrder = dto.SortOrder,
            Closed = false,
            PrintFlag = dto.PrintFlag ? "J" : "N",
            PrintDate = dto.PrintDate,
            Documents = dto.DocumentEntries is { Count: > 0 }
                ? WorkOrderPositionDocumentsCodec.Serialize(dto.DocumentEntries)
                : null,
            Confirmed = dto.Approved ? 1 : 0,
            CanModifyWo = dto.AllowChanges ? 1 : 0,
            StartCapacityPlanning = dto.CapacityPlanning ? 1 : 0,
            StartDisposition = dto.MaterialPlanning ? 1 : 0,
            StartBooking = dto.StartBooking ? 1 : 0,
            StartTimeRequest = dto.StartTimeRequest ? 1 : 0,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            UDF5 = dto.UDF5,
            UDF6 = dto.UDF6,
            UDF7 = dto.UDF7,
            UDF8 = dto.UDF8,
            UDF9 = dto.UDF9,
            UDF10 = dto.UDF10,
            UDF11 = dto.UDF11,
            UDF12 = dto.UDF12,
            UDF13 = dto.UDF13,
            UDF14 = dto.UDF14,
            UDF15 = dto.UDF15,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        // Computed before the insert so the flag is stored with the first save.
        position.AlwaysBreakdownSubassemblies = await exploder.ExpandsAllAsync(header, ct) ? 1 : 0;
        beasContext.WorkOrdersPositions.Add(position);
        // The position row is saved first, inside the transaction, before its structure is
        // exploded.
        await beasContext.SaveChangesAsync(ct);

        // Sub-assembly positions are built through the callback from seeds supplied by the
        // exploder, always against this header.
        var structure = await exploder.ExplodeAsync(
            header,
            position,
            currentUser,
            now,
            (seed, token) => BuildSubAssemblyPositionAsync(header, seed, token),
            position.LineNumber,
            ct);

        beasContext.WorkOrdersPositions.AddRange(structure.SubPositions);
        beasContext.WorkOrderPositionParameters.AddRange(structure.Parameters);
        beasContext.WorkOrderRoutingTools.AddRange(structure.Tools);
        // Materials and operations continue their shared line number sequences.
        if (structure.Materials.Count > 0)
        {
            // Materials continue the shared material number sequence, e.g. a next number of 120
            // and three materials give 120, 121 and 122.
            var nextNumber = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);
            foreach (var material in structure.Materials)
            {
                material.Number = nextNumber++;
            }
            beasContext.WorkOrderMaterials.AddRange(structure.Materials);
        }
        if (structure.Operations.Count > 0)
        {
            // Operations are numbered the same way from the routing sequence.
            var nextNumber = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);
            foreach (var operation in structure.Operations)
            {
                operation.Number = nextNumber++;
            }
            beasContext.WorkOrderRoutings.AddRange(structure.Operations);
        }
        if (structure.LocksWorkOrder)
        {
            // The header is tracked, so the lock is stored by the next save.
            header.Locked = true;
        }

        await beasContext.SaveChangesAsync(ct);
        // The header item code is synced after the structure is saved and before the commit, so it
        // shares the transaction.
        await SyncHeaderItemCodeAsync(docEntry, header, ct);

        if (tx != null)
        {
            await tx.CommitAsync(ct);
        }

        // Notices are written after the commit and are not part of the transaction.
        if (structure.LocksWorkOrder)
        {
            await WriteProtocolNoticesAsync(docEntry, structure.Notices, currentUser);
        }

        // The positions-created follow-up runs only when the position brought materials or operations.
        if (structure.Materials.Count > 0 || structure.Operations.Count > 0)
        {
            // The follow-up and capacity planning run outside the transaction, only when materials
            // or operations were created.
            await followUps.RunAsync(
                [$"/odata4/v1/WorkorderPos/SerialNumberReservation({docEntry},0)"],
                QuantityFollowUpBudget,
                "Position-create follow-up");
            // replan is false here: the new position is planned, not re-planned.
            await ApplyCapacityAfterSaveAsync(new PositionCapacityPlanner(beasContext, logger), position, replan: false);
        }

        // Re-reads the stored position so the result reflects what was saved.
        return await ReadPositionAsync(docEntry, position.LineNumber);
    }

    /// <summary>
    /// After a legacy explosion, the position's document entries reach the row as a follow-up write.
    /// </summary>
    private async Task<WorkOrderPositionDto> WriteCreatedDocumentsAsync(
        WorkOrderPositionDto created,
        List<WorkOrderPositionDocumentEntryDto>? entries,
        CancellationToken ct)
    {
        // Null or empty entries return the created position unchanged.
        if (entries is not { Count: > 0 })
        {
            return created;
        }

        var row = await beasContext.WorkOrdersPositions
            .FirstOrDefaultAsync(x => x.DocEntry == created.DocEntry && x.LineNumber == created.LineNumber, ct);
        // If the row cannot be found, the entries are dropped and the created position is returned
        // as it came.
        if (row == null)
        {
            return created;
        }

        row.Documents = WorkOrderPositionDocumentsCodec.Serialize(entries);
        await beasContext.SaveChangesAsync(ct);
        // Re-reads the row so the result includes the stored document entries.
        return await ReadPositionAsync(created.DocEntry, created.LineNumber);
    }
}
