/*
 * Reads, defaults, validates and creates work order positions using an EF Core context, a legacy
 * HTTP client and a webhook publisher. Journal reads fetch serial/batch journal rows first and
 * then attach their serial/batch numbers with a second query. CreateAsync checks the header and
 * quantities, fills blank fields from item master data and WIP accounts through
 * ApplyItemDefaultsAsync, and checks the warehouse when continuous inventory is on. Items with BOM
 * lines go to the legacy WorkorderPos function and are patched afterwards. All other items are
 * inserted directly inside a serializable transaction, and both paths end by reading the stored
 * position back.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Item.ItemGroup;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    private const int FallbackLineNumberStep = 10;
    /// <summary>
    /// Value matched against SerialBatchJournal.BaseType, so the journal returns only rows that
    /// point back to a work order position.
    /// </summary>
    private const string ReservationWorkOrderBaseType = "wo";
    /// <summary>
    /// Source name passed to the webhook event data when a position is created through the legacy
    /// path.
    /// </summary>
    private const string ChangeLogOrigin = "WorkOrderPositions";
    private readonly BeasDbContext beasContext;
    private readonly IWebhookEventPublisher webhookPublisher;
    private readonly ILegacyApiClient legacyApiClient;
    private readonly ILegacyApiFollowUps followUps;
    private readonly IChangeLogRepository changeLog;
    private readonly ILogger<WorkOrderPositionsService> logger;
    private const string DefaultCalculationSchema = "Std";

    public WorkOrderPositionsService(
        BeasDbContext beasContext,
        IWebhookEventPublisher webhookPublisher,
        ILegacyApiClient legacyApiClient,
        ILegacyApiFollowUps followUps,
        IChangeLogRepository changeLog,
        ILogger<WorkOrderPositionsService>? logger = null)
    {
        this.beasContext = beasContext;
        this.webhookPublisher = webhookPublisher;
        this.legacyApiClient = legacyApiClient;
        this.followUps = followUps;
        this.changeLog = changeLog;
        // A missing logger becomes the no-op NullLogger, so logging calls never need a null check.
        this.logger = logger ?? NullLogger<WorkOrderPositionsService>.Instance;
    }

    /// <summary>
    /// Returns the journal rows for one position, newest first, each carrying its serial/batch
    /// lines. It uses two queries in total instead of one query per row.
    /// </summary>
    public async Task<List<WorkOrderPositionJournalDto>> GetJournalAsync(int docEntry, int lineNumber)
    {
        // Header row: the SerialBatchJournal transaction recorded when this work order
        // position was created — the existing audit record of "what was produced and when".
        var rows = await beasContext.SerialBatchJournals
            .Where(j =>
                j.DocEntry == docEntry &&
                j.BaseType == ReservationWorkOrderBaseType &&
                j.BaseEntry == docEntry &&
                j.BaseLine == lineNumber)
            .OrderByDescending(j => j.CreatedAt)
            .ThenByDescending(j => j.TransSeqNum)
            .Select(j => new WorkOrderPositionJournalDto
            {
                DocEntry = j.DocEntry,
                LineNumber = j.SbLine,
                TransSeqNum = j.TransSeqNum,
                TransNum = j.TransNum,
                BaseType = j.BaseType,
                BaseEntry = j.BaseEntry,
                BaseLine = j.BaseLine,
                ItemCode = j.ItemCode,
                WarehouseCode = j.WhsCode,
                SourceDocType = j.SourceDocType,
                SourceDocEntry = j.SourceDocEntry,
                SourceDocLine = j.SourceDocLine,
                CreatedAt = j.CreatedAt,
                CreatedUser = j.CreatedUser,
                ModifiedAt = j.ModifiedAt,
                ModifiedUser = j.ModifiedUser
            })
            .ToListAsync();

        // With no journal rows there is nothing to attach, so the serial/batch query is skipped.
        if (rows.Count == 0)
        {
            return rows;
        }

        // Sub-line rows: the serial/batch numbers attached to each journal row.
        var transSeqNums = rows.Select(r => r.TransSeqNum).Distinct().ToList();
        // Contains on the distinct sequence numbers becomes a single IN query. The SbLine ordering
        // carries into each group, because GroupBy keeps source order.
        var serialBatches = await beasContext.SerialBatchNums
            .Where(s => transSeqNums.Contains(s.TransSeqNum))
            .OrderBy(s => s.SbLine)
            .Select(s => new
            {
                s.TransSeqNum,
                Line = new WorkOrderPositionSerialBatchDto
                {
                    TransNum = s.TransNum,
                    TransSeqNum = s.TransSeqNum,
                    SbLine = s.SbLine,
                    NumberKind = s.NumberKind,
                    SerialNumber = s.SerialNumber,
                    BatchNumber = s.BatchNumber,
                    SerialNumberEntry = s.SerialNumberEntry,
                    BatchNumberEntry = s.BatchNumberEntry,
                    Quantity = s.Quantity,
                    ExpiryDate = s.ExpiryDate,
                    SupplierSerial = s.SupplierSerial,
                    ManufacturerSerial = s.ManufacturerSerial,
                    AdmissionDate = s.AdmissionDate,
                    SystemSerialNumber = s.SystemSerialNumber,
                    BatchAttribute1 = s.BatchAttribute1,
                    BatchAttribute2 = s.BatchAttribute2
                }
            })
            .ToListAsync();

        var serialBatchesByTransSeqNum = serialBatches
            .GroupBy(s => s.TransSeqNum)
            .ToDictionary(g => g.Key, g => g.Select(s => s.Line).ToList());

        // A row whose TransSeqNum has no serial/batch numbers gets an empty list, so callers never
        // see a null SerialBatches.
        foreach (var row in rows)
        {
            serialBatchesByTransSeqNum.TryGetValue(row.TransSeqNum, out var lines);
            row.SerialBatches = lines ?? [];
        }

        return rows;
    }

    /// <summary>
    /// A null uid returns null without a query. A uid with no matching project task also returns
    /// null.
    /// </summary>
    public async Task<string?> GetTaskNumberAsync(int? projectTaskUid)
    {
        if (!projectTaskUid.HasValue)
        {
            return null;
        }

        return await beasContext.ProjectTasks
            .AsNoTracking()
            .Where(l => l.Prjuid == projectTaskUid)
            .Select(l => l.Task)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Returns the first candidate that is not null, empty or whitespace, or null if none is. For
    /// example, (" ", "01") gives "01".
    /// </summary>
    private static string? FirstNonBlank(params string?[] candidates) =>
        candidates.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c));

    /// <summary>
    /// The header is loaded only to confirm the work order exists, and a missing one throws
    /// KeyNotFoundException. The flags below are the starting values of a new position. Item-based
    /// defaults apply only if the DTO carries an item code.
    /// </summary>
    public async Task<WorkOrderPositionDto> GetCreateDefaultsAsync(int docEntry, CancellationToken ct = default)
    {
        var header = await beasContext.WorkOrders
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
            ?? throw new KeyNotFoundException($"WorkOrder with DocEntry '{docEntry}' not found.");
        var defaults = new WorkOrderPositionDto
        {
            DocEntry = docEntry,
            Approved = false,
            AllowChanges = true,
            MaterialPlanning = true,
            StartTimeRequest = false,
            CapacityPlanning = true,
            Status = WorkOrderPositionDto.WorkOrderPositionStatuses.Planned,
            ActiveStep = 0,
            DateFinished = false,
            StartBooking = false
        };
        return await ApplyItemDefaultsAsync(defaults, ct);
    }

    /// <summary>
    /// QB "ItmGrpPost": Item default warehouse/source; "ItmGl": WIP account heads by book-keeping method.
    /// </summary>
    public async Task<WorkOrderPositionDto> ApplyItemDefaultsAsync(WorkOrderPositionDto dto, CancellationToken ct = default)
    {
        // Without an item code there is no master record to read, so the DTO comes back unchanged.
        if (string.IsNullOrWhiteSpace(dto.ItemCode))
        {
            return dto;
        }

        // The trimmed code is used only for the lookup, and dto.ItemCode keeps its original
        // spacing. An unknown item leaves the DTO untouched.
        var itemCode = dto.ItemCode.Trim();
        var item = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new
            {
                i.ItemName,
                i.Version,
                i.DefaultDrawingNumber,
                i.GLMethod,
                i.ItemGroupCode,
                i.DefaultWarehouse,
                WarehouseSap = i.Warehouse
            })
            .FirstOrDefaultAsync(ct);

        if (item is null)
        {
            return dto;
        }

        // Each field is filled only when blank, so values the caller supplied always win over
        // master data.
        if (string.IsNullOrWhiteSpace(dto.ItemName))
        {
            dto.ItemName = item.ItemName;
        }

        if (string.IsNullOrWhiteSpace(dto.Version))
        {
            dto.Version = item.Version;
        }

        // Master drawing number fills DrawingNumber; DIN also defaults to it (WOR1.SbiDinNum).
        if (string.IsNullOrWhiteSpace(dto.DrawingNumber))
        {
            dto.DrawingNumber = item.DefaultDrawingNumber;
        }

        if (string.IsNullOrWhiteSpace(dto.Din))
        {
            dto.Din = item.DefaultDrawingNumber;
        }

        // The item's own default warehouse is preferred over the Warehouse column. For example, a
        // blank DefaultWarehouse with Warehouse "01" yields "01".
        if (string.IsNullOrWhiteSpace(dto.WarehouseCode))
        {
            dto.WarehouseCode = FirstNonBlank(item.DefaultWarehouse, item.WarehouseSap);
        }

        // This runs after the warehouse default on purpose, because the L and default branches
        // look up accounts by dto.WarehouseCode.
        await ApplyWipAccountsAsync(dto, item.GLMethod, item.ItemGroupCode, ct);

        return dto;
    }

    /// <summary>QB "ItmGl": fill WIP / variance accounts by valuation (C item group, L warehouse×item, otherwise warehouse).</summary>
    private async Task ApplyWipAccountsAsync(
        WorkOrderPositionDto dto,
        string? itemGlMethod,
        short? itemGroupCode,
        CancellationToken ct)
    {
        // The method returns before any query only when both accounts are already set. If just one
        // is set, the lookup still runs, but only the blank one is filled.
        if (!string.IsNullOrWhiteSpace(dto.AccountWip) && !string.IsNullOrWhiteSpace(dto.AccountVariance))
        {
            return;
        }

        string? wipAccount;
        string? varianceAccount;
        var method = itemGlMethod;
        // A blank item-level method falls back to the company-wide SetGlAccountsBy setting. If
        // that is also null, "W" is used, which takes the default branch.
        if (string.IsNullOrWhiteSpace(method))
        {
            method = await beasContext.CompanyInfo
                .AsNoTracking()
                .Select(c => c.SetGlAccountsBy)
                .FirstOrDefaultAsync(ct);
        }

        // Trimming and upper-casing make "c " select the item-group branch. Any code other than C
        // or L reads accounts from the warehouse.
        var gl = (method ?? "W").Trim().ToUpperInvariant();
        (string? Wip, string? Variance) accounts;
        switch (gl)
        {
            case "C":
                // A missing group, item-warehouse or warehouse row yields (null, null), and the
                // blank fields then stay null.
                accounts = await beasContext.ItemGroups
                    .AsNoTracking()
                    .Where(g => g.GroupCode == itemGroupCode)
                    .Select(g => new { g.WipAccount, g.WipVarianceAccount })
                    .FirstOrDefaultAsync(ct)
                    is { } itemGrp ? (itemGrp.WipAccount, itemGrp.WipVarianceAccount) : (null, null);
                break;
            case "L":
                accounts = await beasContext.ItemWarehouses
                    .AsNoTracking()
                    .Where(w => w.ItemCode == dto.ItemCode && w.WhsCode == dto.WarehouseCode)
                    .Select(w => new { w.WipAccount, w.WipVarianceAccount })
                    .FirstOrDefaultAsync(ct)
                    is { } itemWhs ? (itemWhs.WipAccount, itemWhs.WipVarianceAccount) : (null, null);
                break;
            default:
                accounts = await beasContext.Warehouses
                    .AsNoTracking()
                    .Where(w => w.WhsCode == dto.WarehouseCode)
                    .Select(w => new { w.WipAccount, w.WipVarianceAccount })
                    .FirstOrDefaultAsync(ct)
                    is { } whs ? (whs.WipAccount, whs.WipVarianceAccount) : (null, null);
                break;
        }

        (wipAccount, varianceAccount) = accounts;

        // Account values are trimmed before storing. A null lookup result keeps the field null.
        if (string.IsNullOrWhiteSpace(dto.AccountWip))
        {
            dto.AccountWip = wipAccount?.Trim();
        }

        if (string.IsNullOrWhiteSpace(dto.AccountVariance))
        {
            dto.AccountVariance = varianceAccount?.Trim();
        }
    }

    /// <summary>
    /// The pattern `is &lt; 0` lets null through, so optional quantities pass and only an actual
    /// negative value throws.
    /// </summary>
    private static void EnsureNotNegative(decimal? value, string fieldName)
    {
        if (value is < 0)
        {
            throw new ArgumentException($"{fieldName} must not be negative.");
        }
    }

    /// <summary>
    /// Throws only when every precondition holds: both codes are non-blank, continuous inventory is
    /// on, the item exists with InventoryItem "Y", and no unlocked item-warehouse row exists for
    /// the pair.
    /// </summary>
    private async Task EnsureWarehouseAvailableForItemAsync(string? itemCode, string? warehouseCode, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(itemCode) || string.IsNullOrWhiteSpace(warehouseCode))
        {
            return;
        }

        var continuousInventory = await beasContext.CompanyInfo
            .AsNoTracking()
            .Select(c => c.ContinuousInventory)
            .FirstOrDefaultAsync(ct);
        // The check is skipped entirely when ContinuousInventory.IsOn reports the company setting
        // as off.
        if (!ContinuousInventory.IsOn(continuousInventory))
        {
            return;
        }

        var item = itemCode.Trim();
        var warehouse = warehouseCode.Trim();
        var inventoryItem = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == item)
            .Select(i => i.InventoryItem)
            .FirstOrDefaultAsync(ct);
        // An item that is not found gives null, which also skips the check, just like a
        // non-inventory item.
        if (inventoryItem?.Trim() != "Y")
        {
            return;
        }

        var available = await beasContext.ItemWarehouses
            .AsNoTracking()
            .AnyAsync(w =>
                w.ItemCode == item &&
                w.WhsCode == warehouse &&
                w.Locked == "N",
                ct);

        // The exception carries status 400, so a missing, locked or unassigned warehouse is
        // reported as a client error.
        if (!available)
        {
            throw new RenrizaOperationException(
                $"Warehouse '{warehouse}' does not exist, is locked, or is not available for item '{item}'.",
                400);
        }
    }

    /// <summary>
    /// Keeps current unless it is null or empty, and otherwise takes fromItem, then cuts the result
    /// to maxLength. For example, ("", "ABCDEFG", 4) gives "ABCD". Whitespace-only current is kept,
    /// because only emptiness is tested.
    /// </summary>
    private static string? Coalesce(string? current, string? fromItem, int maxLength)
    {
        var value = string.IsNullOrEmpty(current) ? fromItem : current;
        return value is null || value.Length <= maxLength ? value : value[..maxLength];
    }

    public async Task<WorkOrderPositionDto> CreateAsync(int docEntry, WorkOrderPositionDto dto, string? currentUser, CancellationToken ct = default)
    {
        var header = await beasContext.WorkOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct)
            ?? throw new KeyNotFoundException($"WorkOrder with DocEntry '{docEntry}' not found.");

        if (string.IsNullOrWhiteSpace(dto.ItemCode))
        {
            throw new ArgumentException("Item is required.");
        }

        // The negative checks run before the null check, so a null to-produce quantity passes
        // EnsureNotNegative and is then rejected on its own.
        EnsureNotNegative(dto.QuantityConsumption, "Qty. to produce");
        EnsureNotNegative(dto.QuantityPlanned, "Qty. planned");
        EnsureNotNegative(dto.QuantityOrdered, "Qty. ordered");
        if (dto.QuantityConsumption is null)
        {
            throw new ArgumentException("Qty. to produce is required.");
        }

        // Defaults come before the warehouse check, so a warehouse taken from the item master is
        // validated as well.
        dto = await ApplyItemDefaultsAsync(dto, ct);
        await EnsureWarehouseAvailableForItemAsync(dto.ItemCode, dto.WarehouseCode, ct);

        // Items with BOM lines are created through RENRIZA's WorkorderPos function,
        // which explodes the subassembly BOM.
        if (await HasSubassemblyLinesAsync(dto.StlItemCode ?? dto.ItemCode, ct))
        {
            return await CreateViaLegacyExplosionAsync(docEntry, dto, header.DeliveryDate, currentUser, ct);
        }

        // Non-relational providers cannot open transactions, so tx stays null there. Serializable
        // isolation keeps the next-line-number read and the insert together against concurrent
        // creates on the same work order.
        IDbContextTransaction? tx = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable, ct)
            : null;
        try
        {
            // The line number is read inside the transaction, and the barcode below is derived
            // from it.
            var lineNumber = await NextLineNumberAsync(docEntry, ct);
            var now = DateTime.Now;
            // A null or zero planned quantity takes the to-produce quantity. For example, planned
            // 0 and to-produce 5 store 5, and a null ordered quantity then also becomes 5.
            var qtyPlanned = dto.QuantityPlanned is null or 0m
                ? dto.QuantityConsumption!.Value
                : dto.QuantityPlanned.Value;
            var db = new WorkOrderPositionDB
            {
                DocEntry = docEntry,
                LineNumber = lineNumber,
                // Barcode is unique per position and generated here.
                Barcode = WorkOrderPositionBarcode.Generate(docEntry, lineNumber),
                ItemCode = dto.ItemCode,
                ItemName = dto.ItemName,
                Version = dto.Version,
                ShortVariant = dto.ShortVariant,
                Configuration = dto.Configuration,
                VariantRoutingIndex = dto.VariantRoutingIndex,
                // original SAP RENRIZA behaviour: planned defaults to the to-produce quantity
                QuantityPlanned = qtyPlanned,
                QuantityOrdered = dto.QuantityOrdered ?? qtyPlanned,
                QuantityMade = 0m,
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
                // schema / WIP / variance accounts
                SchemaId = dto.SchemaId,
                AccountWip = dto.AccountWip,
                AccountVariance = dto.AccountVariance,
                BatchId = dto.BatchId,
                SortOrder = dto.SortOrder,
                Closed = false,
                PrintFlag = dto.PrintFlag ? "J" : "N",
                PrintDate = dto.PrintDate,
                Confirmed = dto.Approved == false ? 0 : 1,
                CanModifyWo = dto.AllowChanges == false ? 0 : 1,
                StartCapacityPlanning = dto.CapacityPlanning == false ? 0 : 1,
                StartDisposition = dto.MaterialPlanning == false ? 0 : 1,
                StartBooking = dto.StartBooking == false ? 0 : 1,
                StartTimeRequest = dto.StartTimeRequest == false ? 0 : 1,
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
            // The insert, the header item sync and the commit all share tx, so a failure in
            // SyncHeaderItemCodeAsync also discards the new row.
            beasContext.WorkOrdersPositions.Add(db);
            await beasContext.SaveChangesAsync(ct);
            await SyncHeaderItemCodeAsync(docEntry, header, ct);
            if (tx is not null) await tx.CommitAsync(ct);
            // The position is re-read after the commit so the result reflects what was stored, not
            // the input DTO.
            return await ReadPositionAsync(docEntry, db.LineNumber);
        }
        finally
        {
            // Disposing a transaction that was never committed rolls it back, which undoes the
            // insert if any step above threw.
            if (tx is not null) await tx.DisposeAsync();
        }
    }

    /// <summary>
    /// True when the item (or its revision, which drives BOM/routing lookup) has BOM lines,
    /// i.e. the position needs the full resource/material explosion of the RENRIZA function.
    /// </summary>
    private async Task<bool> HasSubassemblyLinesAsync(string? bomCode, CancellationToken ct)
        => bomCode is not null && bomCode.Trim() is { Length: > 0 } bom
           && await beasContext.BomLines.AnyAsync(l => l.ParentItemCode == bom, ct);

    /// <summary>
    /// Creates a position whose BOM must be exploded by running RENRIZA's WorkorderPos function
    /// via the legacy endpoint. The typed columns RENRIZA does not know are written on the created
    /// row afterwards, and the creation is published as a webhook.
    /// </summary>
    private async Task<WorkOrderPositionDto> CreateViaLegacyExplosionAsync(
        int docEntry,
        WorkOrderPositionDto dto,
        DateTime? headerDeliveryDate,
        string? currentUser,
        CancellationToken ct)
    {
        // The line number is chosen here and sent to the legacy function. Step 2 then looks the
        // new position up by this same number.
        var lineNumber = await NextLineNumberAsync(docEntry, ct);

        // 1. Issue RENRIZA's WorkorderPos function (full logic, BOM explosion included).
        var payload = new Dictionary<string, object?>
        {
            ["DocEntry"] = docEntry,
            ["LineNumber"] = lineNumber,
            ["ItemCode"] = dto.ItemCode,
            ["Quantity"] = dto.QuantityConsumption ?? dto.QuantityPlanned.GetValueOrDefault()
        };

        // The position's own delivery date wins over the header's, and it is sent as a
        // year-month-day string. With neither set, the key is left out.
        var deliveryDate = dto.DeliveryDate ?? headerDeliveryDate;
        if (deliveryDate.HasValue)
        {
            payload["DeliveryDate"] = deliveryDate.Value.ToString("yyyy-MM-dd");
        }

        if (!string.IsNullOrWhiteSpace(dto.WarehouseCode))
        {
            payload["WhsCode"] = dto.WarehouseCode;
        }

        var renrizaPayload = JsonSerializer.Serialize(payload);
        using var content = new StringContent(renrizaPayload, System.Text.Encoding.UTF8, "application/json");
        var response = await legacyApiClient.PostAsync("/odata4/v1/WorkorderPos", content, ct);
        var responseBody = await response.Content.ReadAsStringAsync(ct);
        // A failed call is rethrown with the response's status code. It uses the extracted error
        // message when one is found, and the raw body otherwise.
        if (!response.IsSuccessStatusCode)
        {
            var message = LegacyFunctionResponse.ExtractErrorMessage(responseBody) ?? responseBody;
            throw new RenrizaOperationException($"RENRIZA Error: {message}", (int)response.StatusCode);
        }

        // 2. Read back the position RENRIZA created.
        var created = await beasContext.WorkOrdersPositions
            .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct)
            ?? throw new RenrizaOperationException(
                $"Legacy WorkorderPos call succeeded but no new position for item '{dto.ItemCode}' appeared on work order {docEntry}.",
                502);

        // 3. Notify listeners, mirroring the repository's own AfterCreate publish.
        var changedNewValue = JsonSerializer.Serialize(new Dictionary<string, object?>
        {
            ["DocEntry"] = docEntry,
            ["LineNumber"] = lineNumber
        });
        // The event payload identifies the position only by DocEntry and LineNumber, and it is
        // published before the typed fields below are saved.
        await webhookPublisher.PublishAsync(
            "workorderpositions.created",
            changedNewValue,
            new WebhookEventData(ChangeLogOrigin, "created", changedNewValue));

        // 4. Scheduling/produced-item columns the RENRIZA function has no knowledge of.
        ApplyTypedFields(created, dto, await ResolveProjectTaskUidAsync(dto.Project, dto.ProjectTask), deliveryDate, currentUser);

        // The follow-up save runs inside the scope returned by AuditInterceptor.Suppress(), which
        // is disposed immediately after the save.
        using (AuditInterceptor.Suppress())
        {
            await beasContext.SaveChangesAsync(ct);
        }

        return await ReadPositionAsync(docEntry, lineNumber);
    }
}
