using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Reservation.WoReservation;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Models.Views.WoReservationStock;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Entities.WoReservations;

/// <summary>
/// BEAS-side writer of work-order stock reservations: creates or merges single reservations after a
/// stock recheck, deletes BEAS reservations and assigns open demand lines automatically.
/// </summary>
public class WoReservationsService : IWoReservationsRepository
{
    private const string WorkOrderBaseType = "wo";
    private const string ReservationTypeStock = "S";

    /// <summary>Fixed lock level, the same for every reservation written here.</summary>
    private const string DetailLockLevel = "D";

    private const string BeasCreator = "BEAS";
    private const string YesFlag = "Y";

    /// <summary>Booking-off switch: "J" on <c>reservation_disable</c> shuts the reservation module off.</summary>
    private const string ReservationDisabledVariable = "reservation_disable";
    private const string DisabledFlag = "J";

    /// <summary>
    /// Every new row expires this many days after creation; a merge does not change the expiry.
    /// </summary>
    private const int LifetimeDays = 900;
    /// <summary>
    /// Total number of saves per CreateAsync, including the first; only the first four failures are
    /// retried.
    /// </summary>
    private const int KeyGenerationAttempts = 5;

    private const string BackflushIssueMethod = "B";
    private const string RetroBatchVariable = "fert_charge";
    private const string RetroSerialVariable = "fert_rserie";
    private const string BatchNumberFillVariable = "fert_batchnumfill";
    private const string RetroEnabledFlag = "J";
    private const string NoBatchNumberFill = "n";
    private const string ReleasedBatchStatus = "0";
    private const string StagingWarehouseFlag = "B";

    /// <summary>The quantity a serial-managed item is always reserved with: one serial number, one unit.</summary>
    private static readonly decimal SerialReservationQuantity = 1;

    private readonly BeasDbContext beasContext;
    private readonly IReservationsRepository reservationsService;
    private readonly IWoReservationDemandsRepository woReservationDemandsService;
    private readonly IWoReservationStocksRepository woReservationStocksService;
    private readonly ISystemSettingsRepository settingsService;

    public WoReservationsService(
        BeasDbContext beasContext,
        IReservationsRepository reservationsService,
        IWoReservationDemandsRepository woReservationDemandsService,
        IWoReservationStocksRepository woReservationStocksService,
        ISystemSettingsRepository settingsService)
    {
        this.beasContext = beasContext;
        this.reservationsService = reservationsService;
        this.woReservationDemandsService = woReservationDemandsService;
        this.woReservationStocksService = woReservationStocksService;
        this.settingsService = settingsService;
    }

    // ──────────────────────────────────────────────────────────────────────────────────────────────
    // Create
    // ──────────────────────────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Creates or merges one reservation. The stock recheck, the key generation and the write run
    /// inside one transaction that is retried when the write collides with another reservation.
    /// </summary>
    public async Task<ReservationDto> CreateAsync(WoReservationRequestDto request, string currentUser)
    {
        await AssertReservationsEnabledAsync();

        ItemDB item = await RequireItemAsync(request.ItemCode);
        WarehouseDB warehouse = await RequireWarehouseAsync(request.WarehouseCode);

        // A reservation for a line the work order does not consume would survive the work order and
        // distort every line that does.
        await RequireDemandLineAsync(request);

        // The carrier is fixed once per request: which batch/serial number this reservation row points
        // at. Re-resolving it inside every retry would only repeat the same two queries.
        StockCarrier carrier = await ResolveCarrierAsync(request, item);

        // Each pass recomputes the line number and the internal key against the current maxima. A
        // DocEntry supplied by the request stays fixed across passes.
        for (int attempt = 1; ; attempt++)
        {
            // Serializable, so two concurrent writers cannot over-reserve the same stock.
            IDbContextTransaction? transaction = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable)
                : null;
            try
            {
                // The stock is rechecked on every pass, inside the transaction, so a retry sees
                // reservations committed meanwhile.
                WoReservationStockDto stock = await RequireAvailableStockAsync(request, carrier);

                // Merge into an existing row of BEAS's own for the same demand and carrier instead of
                // adding a second one.
                ReservationDB? mergeTarget = await FindMergeTargetAsync(request, carrier);
                ReservationDB written = mergeTarget is null
                    ? await AddRowAsync(request, item, warehouse, carrier, stock, currentUser)
                    : Merge(mergeTarget, request, item, currentUser);

                try
                {
                    await beasContext.SaveChangesAsync();
                    if (transaction is not null)
                    {
                        await transaction.CommitAsync();
                    }

                    return await LoadWrittenLineAsync(written.DocEntry, written.LineNumber);
                }
                catch (Exception ex) when (IsWriteConflict(ex) && attempt < KeyGenerationAttempts)
                {
                    // Two reservations computed the same key: the unique key lost the race, not us.
                    beasContext.Entry(written).State = EntityState.Detached;
                    if (transaction is not null)
                    {
                        await transaction.RollbackAsync();
                    }
                }
            }
            finally
            {
                if (transaction is not null)
                {
                    await transaction.DisposeAsync();
                }
            }
        }
    }

    /// <summary>
    /// A write that collided with another one. EF reports it as <see cref="DbUpdateException"/>; it can
    /// also surface wrapped in an <see cref="InvalidOperationException"/> around a
    /// <see cref="System.Data.Common.DbException"/> or <see cref="DbUpdateException"/>.
    /// </summary>
    internal static bool IsWriteConflict(Exception ex) =>
        ex is DbUpdateException
        || (ex is InvalidOperationException
            && ex.InnerException is global::System.Data.Common.DbException or DbUpdateException);

    // ──────────────────────────────────────────────────────────────────────────────────────────────
    // Delete
    // ──────────────────────────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Deletes one reservation line; only BEAS stock reservations may be deleted.
    /// </summary>
    public async Task DeleteAsync(int docEntry, int lineNumber)
    {
        ReservationDB? row = await beasContext.Reservations
            .FirstOrDefaultAsync(r => r.DocEntry == docEntry && r.LineNumber == lineNumber);

        if (row is null)
        {
            throw new EntityNotFoundException("RESERVATION", [docEntry, lineNumber]);
        }

        // A null creator counts as empty and is refused.
        if (row.ReservationType != ReservationTypeStock || (row.CreatedBy ?? "").Trim() != BeasCreator)
        {
            throw new InvalidOperationException("Only BEAS reservations can be deleted.");
        }

        beasContext.Reservations.Remove(row);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Removes every BEAS stock reservation of one work-order demand line and returns how many were
    /// removed.
    /// </summary>
    public async Task<int> DeleteForDemandLineAsync(int workOrderId, int workOrderPositionId, int bomLineId)
    {
        List<ReservationDB> rows = await beasContext.Reservations
            .Where(r =>
                r.ReservationType == ReservationTypeStock
                && (r.CreatedBy ?? "").Trim() == BeasCreator
                && (r.BaseType ?? "").Trim() == WorkOrderBaseType
                && (r.BaseDocEntry ?? 0) == workOrderId
                && (r.BaseLineNum ?? 0) == workOrderPositionId
                && (r.BaseLineNum2 ?? 0) == bomLineId)
            .ToListAsync();

        // Nothing is saved when nothing matched.
        if (rows.Count == 0)
        {
            return 0;
        }

        beasContext.Reservations.RemoveRange(rows);
        await beasContext.SaveChangesAsync();
        return rows.Count;
    }

    // ──────────────────────────────────────────────────────────────────────────────────────────────
    // Validation
    // ──────────────────────────────────────────────────────────────────────────────────────────────

    private async Task AssertReservationsEnabledAsync()
    {
        IReadOnlyDictionary<string, string?> setup = await settingsService.GetMapAsync([ReservationDisabledVariable]);
        // Trimmed and upper-cased, so " j " also disables. A missing or null setting leaves the
        // module on.
        string? disabled = setup.String(ReservationDisabledVariable)?.Trim().ToUpperInvariant();
        if (disabled == DisabledFlag)
        {
            throw new ValidationException("The reservation module is deactivated.");
        }
    }

    private async Task<ItemDB> RequireItemAsync(string itemCode)
    {
        ItemDB? item = await beasContext.Items.AsNoTracking()
            .FirstOrDefaultAsync(i => i.ItemCode == itemCode);

        return item ?? throw new ValidationException($"Item '{itemCode}' does not exist.");
    }

    private async Task<WarehouseDB> RequireWarehouseAsync(string warehouseCode)
    {
        WarehouseDB? warehouse = await beasContext.Warehouses.AsNoTracking()
            .FirstOrDefaultAsync(w => w.WhsCode == warehouseCode);

        return warehouse ?? throw new ValidationException($"Warehouse '{warehouseCode}' does not exist.");
    }

    private async Task RequireDemandLineAsync(WoReservationRequestDto request)
    {
        WorkOrderMaterialDB? line = await beasContext.WorkOrderMaterials.AsNoTracking()
            .FirstOrDefaultAsync(m =>
                m.DocEntry == request.WorkOrderId
                && m.LineNumber == request.WorkOrderPositionId
                && m.BomLineId == request.BomLineId);

        if (line is null)
        {
            throw new ValidationException(
                $"Work order demand line {request.WorkOrderId}/{request.WorkOrderPositionId}/{request.BomLineId} does not exist.");
        }

        if (line.ItemCode != request.ItemCode)
        {
            throw new ValidationException(
                $"Work order demand line {request.WorkOrderId}/{request.WorkOrderPositionId}/{request.BomLineId} " +
                $"consumes item '{line.ItemCode}', not '{request.ItemCode}'.");
        }
    }

    /// <summary>
    /// The batch or serial number a reservation row points at, resolved by its system number when
    /// one is given, otherwise by its distribution number. Items without either management get an
    /// empty carrier.
    /// </summary>
    private async Task<StockCarrier> ResolveCarrierAsync(WoReservationRequestDto request, ItemDB item)
    {
        // A positive system number wins. The distribution number is then ignored, and otherwise it
        // is matched case-insensitively after trimming.
        int? sysNumber = request.SysNumber is > 0 ? request.SysNumber : null;
        string requestedLowered = (request.DistNumber ?? "").Trim().ToLower();
        string carrier = sysNumber is not null ? $"#{sysNumber}" : $"'{request.DistNumber?.Trim()}'";

        // Batch management is checked first, so an item flagged for both is treated as
        // batch-managed.
        if (item.ManageBatchNumbers == YesFlag)
        {
            IQueryable<BeasBusiness.Models.BatchNumber.BatchNumberDB> batches = beasContext.BatchNumbers.AsNoTracking()
                .Where(b => b.ItemCode == item.ItemCode);

            batches = sysNumber is not null
                ? batches.Where(b => b.SysNumber == sysNumber)
                : batches.Where(b => (b.DistNumber ?? "").ToLower() == requestedLowered);

            BeasBusiness.Models.BatchNumber.BatchNumberDB? batch = await batches.FirstOrDefaultAsync();
            if (batch is null)
            {
                throw new ValidationException($"Batch number {carrier} does not exist for item '{item.ItemCode}'.");
            }

            // For batches the stored batch number is the distribution number.
            return new StockCarrier(batch.SysNumber ?? 0, batch.DistNumber ?? "", batch.DistNumber ?? "");
        }

        if (item.ManageSerialNumbers == YesFlag)
        {
            IQueryable<BeasBusiness.Models.SerialNumber.SerialNumberDB> serials = beasContext.SerialNumbers.AsNoTracking()
                .Where(s => s.ItemCode == item.ItemCode);

            serials = sysNumber is not null
                ? serials.Where(s => s.SysNumber == sysNumber)
                : serials.Where(s => (s.DistNumber ?? "").ToLower() == requestedLowered);

            BeasBusiness.Models.SerialNumber.SerialNumberDB? serial = await serials.FirstOrDefaultAsync();
            if (serial is null)
            {
                throw new ValidationException($"Serial number {carrier} does not exist for item '{item.ItemCode}'.");
            }

            // Math.Abs lets -1 through as well as 1.
            if (Math.Abs(request.Quantity) != SerialReservationQuantity)
            {
                throw new ValidationException(
                    $"Serial-number managed item '{item.ItemCode}' can only be reserved with quantity 1.");
            }

            int serialSys = serial.SysNumber ?? 0;
            // For serials the stored batch number is the system number as text.
            return new StockCarrier(serialSys, serial.DistNumber ?? "", serialSys.ToString());
        }

        // Unmanaged items use system number 0, which the stock recheck then matches.
        return new StockCarrier(0, "", "");
    }

    /// <summary>
    /// Refuses a reservation the requested warehouse, bin location and carrier do not cover with
    /// enough free stock. It runs inside the same transaction as the write that follows it.
    /// </summary>
    private async Task<WoReservationStockDto> RequireAvailableStockAsync(WoReservationRequestDto request, StockCarrier carrier)
    {
        // Blank bin and RFID are compared as empty strings.
        string binCode = (request.BinCode ?? "").Trim();
        string rfid = (request.Rfid ?? "").Trim();

        WoReservationStockDto? row = await woReservationStocksService
            .Get(request.ItemCode, request.Version, request.WorkOrderId, request.WorkOrderPositionId, request.BomLineId, request.WarehouseCode)
            .FirstOrDefaultAsync(s =>
                s.WarehouseCode == request.WarehouseCode
                && s.SysNumber == carrier.SysNumber
                && s.BinCode == binCode
                && s.Rfid == rfid);

        decimal available = row?.Available ?? 0m;
        // A missing stock row is refused like a shortage and reported with 0 available.
        if (row is null || request.Quantity > available)
        {
            throw new InsufficientStockException(
                $"Stock is not sufficient. Available: {available:0.######}, requested: {request.Quantity:0.######}.");
        }

        return row;
    }

    /// <summary>
    /// An existing stock reservation that the requested one may be merged into: same demand
    /// line, same warehouse, bin and carrier. The emptiness comparisons match nulls and blanks, so a
    /// row with a null bin code merges with one with a blank one.
    /// </summary>
    private Task<ReservationDB?> FindMergeTargetAsync(WoReservationRequestDto request, StockCarrier carrier)
    {
        string binCode = (request.BinCode ?? "").Trim();
        string rfid = (request.Rfid ?? "").Trim();

        return beasContext.Reservations
            .Where(r =>
                r.ReservationType == ReservationTypeStock
                && (r.CreatedBy ?? "").Trim() == BeasCreator
                && r.ItemCode == request.ItemCode
                && r.WarehouseCode == request.WarehouseCode
                && (r.DistNumber ?? "") == carrier.DistNumber
                && (r.BinCode ?? "") == binCode
                && (r.Rfid ?? "") == rfid
                && (r.BaseType ?? "").Trim() == WorkOrderBaseType
                && (r.BaseDocEntry ?? 0) == request.WorkOrderId
                && (r.BaseLineNum ?? 0) == request.WorkOrderPositionId
                && (r.BaseLineNum2 ?? 0) == request.BomLineId)
            .OrderBy(r => r.DocEntry)
            .ThenBy(r => r.LineNumber)
            .FirstOrDefaultAsync();
    }

    // ──────────────────────────────────────────────────────────────────────────────────────────────
    // Row writing
    // ──────────────────────────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Raises the quantity of an existing row by the requested amount. A serial number that is
    /// already reserved for the demand line cannot be reserved a second time.
    /// </summary>
    private static ReservationDB Merge(ReservationDB existing, WoReservationRequestDto request, ItemDB item, string currentUser)
    {
        // A serial row whose quantity has dropped to 0 may take the unit again.
        if (item.ManageSerialNumbers == YesFlag && (existing.Quantity ?? 0m) > 0m)
        {
            throw new InvalidOperationException(
                $"Serial number '{existing.DistNumber}' is already reserved for this demand line.");
        }

        DateTime now = DateTime.Now;
        existing.Quantity = (existing.Quantity ?? 0m) + request.Quantity;
        // The originally reserved quantity follows the merged total rather than keeping the first
        // row's value.
        existing.QuantityOrigReserved = existing.Quantity;
        existing.ModifiedTimestamp = now;
        existing.ModifiedUser = currentUser;
        return existing;
    }

    private async Task<ReservationDB> AddRowAsync(
        WoReservationRequestDto request,
        ItemDB item,
        WarehouseDB warehouse,
        StockCarrier carrier,
        WoReservationStockDto stock,
        string currentUser)
    {
        ReservationDB row = await BuildRowAsync(request, item, warehouse, carrier, stock, currentUser);
        beasContext.Reservations.Add(row);
        return row;
    }

    /// <summary>
    /// Builds a new reservation row. The document key is the highest reservation <c>DocEntry</c> plus
    /// one, the line number the document's highest line plus one and the internal key the highest
    /// internal key plus one.
    ///
    /// Two reservations computing the same key is caught by the unique key and retried by the caller.
    /// A <c>DocEntry</c> supplied by the request is taken as is.
    /// </summary>
    private async Task<ReservationDB> BuildRowAsync(
        WoReservationRequestDto request,
        ItemDB item,
        WarehouseDB warehouse,
        StockCarrier carrier,
        WoReservationStockDto stock,
        string currentUser)
    {
        int docEntry = request.DocEntry is > 0 ? request.DocEntry.Value : await NextDocEntryAsync();

        int? lastLineNumber = await beasContext.Reservations.Where(r => r.DocEntry == docEntry).MaxAsync(r => (int?)r.LineNumber);
        int lineNumber = (lastLineNumber ?? 0) + 1;

        // The internal key is global across all reservations, not per document.
        int? lastInternalKey = await beasContext.Reservations.MaxAsync(r => r.InternalKey);
        int internalKey = (lastInternalKey ?? 0) + 1;

        DateTime now = DateTime.Now;

        return new ReservationDB
        {
            DocEntry = docEntry,
            LineNumber = lineNumber,
            InternalKey = internalKey,
            ReservationType = ReservationTypeStock,
            InvLockLevel = DetailLockLevel,
            CreatedBy = BeasCreator,
            BaseType = WorkOrderBaseType,
            BaseDocEntry = request.WorkOrderId,
            BaseLineNum = request.WorkOrderPositionId,
            BaseLineNum2 = request.BomLineId,
            ItemCode = item.ItemCode,
            WarehouseCode = warehouse.WhsCode,
            BatchNum = carrier.BatchNumber,
            DistNumber = carrier.DistNumber,
            SysNumber = carrier.SysNumber,
            BinCode = (request.BinCode ?? "").Trim(),
            Rfid = (request.Rfid ?? "").Trim(),
            Version = stock.Version,
            Quantity = request.Quantity,
            QuantityOrigReserved = request.Quantity,
            Lifetime = now.AddDays(LifetimeDays),
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };
    }

    private async Task<int> NextDocEntryAsync()
    {
        int? lastDocEntry = await beasContext.Reservations.MaxAsync(r => (int?)r.DocEntry);
        return (lastDocEntry ?? 0) + 1;
    }

    private async Task<ReservationDto> LoadWrittenLineAsync(int docEntry, int lineNumber)
    {
        ReservationDto? dto = await reservationsService.GetByKeyAsync(docEntry, lineNumber);
        if (dto is null)
        {
            throw new InvalidOperationException(
                $"Reservation with DocEntry '{docEntry}' and LineNumber '{lineNumber}' could not be read back after writing.");
        }

        return dto;
    }

    // ──────────────────────────────────────────────────────────────────────────────────────────────
    // AutoAssign
    // ──────────────────────────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Assigns stock to the requested demand lines. The availability bookkeeping below carries no
    /// state over from the caller and nothing is written except through an ordinary
    /// <see cref="CreateAsync"/> per reservation.
    /// </summary>
    public async Task<WoPreAssignResultDto> PreAssignAsync(WoPreAssignRequestDto request, string currentUser)
    {
        await AssertReservationsEnabledAsync();
        PreAssignSetup setup = await LoadPreAssignSetupAsync();

        // The material lines of every distinct work order in the request, narrowed to the asked lines.
        IReadOnlyList<WoReservationDemandDto> lines = await LoadRequestedLinesAsync(request);

        IReadOnlyDictionary<string, string> issueMethods = await LoadIssueMethodsAsync(lines);
        IReadOnlyList<string> stagingWarehouses = await LoadStagingWarehouseCodesAsync();

        // Every reservation line of the call carries one document key.
        int docEntry = request.DocEntry is > 0 ? request.DocEntry.Value : await NextDocEntryAsync();

        StockLedger ledger = new();
        List<WoPreAssignLineResultDto> results = [];
        int allocationCount = 0;
        bool notAssignedBatchNumbers = false;

        foreach (WoReservationDemandDto line in lines)
        {
            decimal required = line.Requirement;
            // The reservation is read from the database per line, so rows written by an earlier
            // run, or by another creator, reduce what is still open.
            decimal reservedForLine = await StockReservedForLineAsync(line);
            // Over-reserved lines give a negative value. SkipReason reports them as NothingOpen,
            // and LineResult clamps them to 0.
            decimal stillRequired = required - reservedForLine;

            WoPreAssignOutcome? skipped = SkipReason(line, issueMethods, setup, stillRequired);
            if (skipped is not null)
            {
                notAssignedBatchNumbers |= skipped == WoPreAssignOutcome.SkippedBatchNumbersNotAssigned;
                results.Add(LineResult(line, stillRequired, 0, skipped.Value));
                continue;
            }

            IReadOnlyList<WoReservationStockDto> candidates = await LoadCandidatesAsync(line, request.PriorityWarehouseCode, stagingWarehouses, setup);

            decimal allocated = 0;
            foreach (WoReservationStockDto candidate in candidates)
            {
                // The ledger spans every line of the call, so stock taken for an earlier line in
                // the sorted order is no longer offered to later ones.
                decimal take = TakeFrom(candidate, ledger, line, stillRequired - allocated);
                if (take <= 0)
                {
                    continue;
                }

                try
                {
                    // Each CreateAsync commits its own transaction. Rows written before an
                    // exception other than InsufficientStockException stay committed when that
                    // exception ends the run.
                    await CreateAsync(ReserveRequest(line, candidate, take, docEntry), currentUser);
                }
                catch (InsufficientStockException)
                {
                    // The recheck inside CreateAsync refused: another reservation took this stock
                    // between our read and our write. Never force it - exhaust the row and go on.
                    ledger.Exhaust(candidate);
                    continue;
                }

                ledger.Allocate(candidate, take);
                allocated += take;
                allocationCount++;

                // Allocations never exceed the remainder, so equality is the normal exit.
                if (allocated >= stillRequired)
                {
                    break;
                }
            }

            results.Add(LineResult(line, stillRequired, allocated, Covered(stillRequired, allocated)));
        }

        return new WoPreAssignResultDto
        {
            Lines = results,
            AllocationCount = allocationCount,
            DocEntry = docEntry,
            NotAssignedBatchNumbers = notAssignedBatchNumbers,
        };
    }

    /// <summary>
    /// The material lines the call may reserve for: every demand line of each requested work order
    /// that was asked for, ordered by work order, position and BOM line.
    /// </summary>
    private async Task<IReadOnlyList<WoReservationDemandDto>> LoadRequestedLinesAsync(WoPreAssignRequestDto request)
    {
        List<WoReservationDemandDto> lines = [];
        // Distinct work orders keep a work order named on several request lines from loading its
        // demand twice.
        foreach (int workOrderId in request.Lines.Select(l => l.WorkOrderId).Distinct())
        {
            lines.AddRange(await woReservationDemandsService.Get(workOrderId, null, null).ToListAsync());
        }

        HashSet<(int WorkOrderId, int PositionId, int BomLineId)> requested = request.Lines
            .Select(l => (l.WorkOrderId, l.WorkOrderPositionId, l.BomLineId))
            .ToHashSet();

        return lines
            .Where(l => requested.Contains((l.WorkOrderId, l.WorkOrderPositionId, l.BomLineId)))
            .OrderBy(l => l.WorkOrderId).ThenBy(l => l.WorkOrderPositionId).ThenBy(l => l.BomLineId)
            .ToList();
    }

    /// <summary>
    /// What the stock reservations of the line already claim: every reservation whose demand
    /// or link reference is the line. A line that already covers its requirement is left alone, so
    /// two runs cannot reserve the same open quantity twice.
    /// </summary>
    private async Task<decimal> StockReservedForLineAsync(WoReservationDemandDto line)
    {
        // Base and link references both count. A row carrying both is still summed once because it
        // is one row.
        return await beasContext.Reservations.AsNoTracking()
            .Where(r =>
                r.ReservationType == ReservationTypeStock
                && ((r.BaseType == WorkOrderBaseType
                        && r.BaseDocEntry == line.WorkOrderId
                        && r.BaseLineNum == line.WorkOrderPositionId
                        && r.BaseLineNum2 == line.BomLineId)
                    || (r.LinkType == WorkOrderBaseType
                        && r.LinkDocEntry == line.WorkOrderId
                        && r.LinkLineNum == line.WorkOrderPositionId
                        && r.LinkLineNum2 == line.BomLineId)))
            .SumAsync(r => r.Quantity) ?? 0m;
    }

    private async Task<PreAssignSetup> LoadPreAssignSetupAsync()
    {
        IReadOnlyDictionary<string, string?> setup = await settingsService.GetMapAsync([
            RetroBatchVariable,
            RetroSerialVariable,
            BatchNumberFillVariable,
        ]);

        return new PreAssignSetup(
            RetroBatchNumbers: Flag(setup, RetroBatchVariable) == RetroEnabledFlag,
            RetroSerialNumbers: Flag(setup, RetroSerialVariable) == RetroEnabledFlag,
            BatchNumberFill: setup.TryGetValue(BatchNumberFillVariable, out string? fill)
                ? (fill ?? "").Trim().ToLowerInvariant()
                : NoBatchNumberFill);
    }

    private static string Flag(IReadOnlyDictionary<string, string?> setup, string variableId)
    {
        return (setup.String(variableId) ?? "").Trim().ToUpperInvariant();
    }

    /// <summary>
    /// The issue methods of the requested lines' items, keyed by item code; they decide which lines
    /// are backflush lines.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, string>> LoadIssueMethodsAsync(IReadOnlyList<WoReservationDemandDto> lines)
    {
        // Lines without an item code are left out of the lookup and so never count as backflush.
        List<string> itemCodes = lines.Select(l => l.ItemCode ?? "").Where(c => c.Length > 0).Distinct().ToList();

        List<ItemDB> items = await beasContext.Items.AsNoTracking()
            .Where(i => itemCodes.Contains(i.ItemCode))
            .ToListAsync();

        return items.ToDictionary(i => i.ItemCode, i => i.IssueMethod ?? "");
    }

    /// <summary>BEAS staging warehouses, the default source besides the line's own warehouse.</summary>
    private async Task<IReadOnlyList<string>> LoadStagingWarehouseCodesAsync()
    {
        return await beasContext.Warehouses.AsNoTracking()
            .Where(w => (w.BeasLocked ?? "") == StagingWarehouseFlag)
            .Select(w => w.WhsCode)
            .ToListAsync();
    }

    /// <summary>
    /// The reason a line is not assigned: it is not auto-assignable, nothing is open, or it is batch
    /// or serial managed while no batch number fill is set. Null means the line is assigned.
    /// </summary>
    private static WoPreAssignOutcome? SkipReason(
        WoReservationDemandDto line,
        IReadOnlyDictionary<string, string> issueMethods,
        PreAssignSetup setup,
        decimal required)
    {
        // Checked before the open quantity, so a manual-issue line with nothing open reports
        // SkippedManualIssue.
        if (!IsAutoAssignable(line, issueMethods, setup))
        {
            return WoPreAssignOutcome.SkippedManualIssue;
        }

        if (required <= 0)
        {
            return WoPreAssignOutcome.NothingOpen;
        }

        // No number selection and the line is batch or serial managed: nothing may be created.
        if (setup.BatchNumberFill == NoBatchNumberFill && IsBatchOrSerialManaged(line))
        {
            return WoPreAssignOutcome.SkippedBatchNumbersNotAssigned;
        }

        return null;
    }

    private static bool IsAutoAssignable(
        WoReservationDemandDto line,
        IReadOnlyDictionary<string, string> issueMethods,
        PreAssignSetup setup)
    {
        // The retro switches make a batch- or serial-managed line assignable whatever its issue
        // method. Otherwise only a backflush item qualifies, and an item missing from the map does
        // not.
        if (setup.RetroBatchNumbers && line.ManageBatchNumbers == YesFlag)
        {
            return true;
        }

        if (setup.RetroSerialNumbers && line.ManageSerialNumbers == YesFlag)
        {
            return true;
        }

        return issueMethods.TryGetValue(line.ItemCode ?? "", out string? method) && method == BackflushIssueMethod;
    }

    private static bool IsBatchOrSerialManaged(WoReservationDemandDto line)
    {
        return line.ManageBatchNumbers == YesFlag || line.ManageSerialNumbers == YesFlag;
    }

    /// <summary>
    /// A line's candidate stock, ordered for consumption: only released batches and, when the line has
    /// one, only rows of its version. Without a priority warehouse only staging warehouses and the
    /// line's own warehouse qualify.
    /// </summary>
    private async Task<IReadOnlyList<WoReservationStockDto>> LoadCandidatesAsync(
        WoReservationDemandDto line,
        string? priorityWarehouseCode,
        IReadOnlyList<string> stagingWarehouses,
        PreAssignSetup setup)
    {
        List<WoReservationStockDto> rows = await woReservationStocksService
            .Get(line.ItemCode ?? "", line.Version, line.WorkOrderId, line.WorkOrderPositionId, line.BomLineId, priorityWarehouseCode)
            .ToListAsync();

        if (string.IsNullOrEmpty(priorityWarehouseCode))
        {
            // With a priority warehouse, Get is narrowed by it and this staging filter does not
            // apply.
            rows = rows.Where(r => stagingWarehouses.Contains(r.WarehouseCode) || r.WarehouseCode == line.WarehouseCode).ToList();
        }

        rows = rows
            .Where(r => r.BatchStatus == ReleasedBatchStatus)
            .Where(r => string.IsNullOrEmpty(line.Version) || (r.Version ?? "") == line.Version)
            .ToList();

        return Order(rows, line, stagingWarehouses, setup);
    }

    /// <summary>
    /// Orders candidates: already assigned stock first, then by warehouse tier, then the line's default
    /// bin, then by the batch number fill rule.
    /// </summary>
    private static IReadOnlyList<WoReservationStockDto> Order(
        IReadOnlyList<WoReservationStockDto> rows,
        WoReservationDemandDto line,
        IReadOnlyList<string> stagingWarehouses,
        PreAssignSetup setup)
    {
        IOrderedEnumerable<WoReservationStockDto> byRoute = rows
            .OrderByDescending(r => r.Assigned)
            .ThenBy(r => WarehouseTier(r, line, stagingWarehouses))
            .ThenByDescending(r => !string.IsNullOrEmpty(line.DefaultBinCode) && r.BinCode == line.DefaultBinCode);

        // An unknown or blank fill value falls through to ordering by distribution number. Only
        // "n" adds no tie-break, and SkipReason keeps batch- and serial-managed lines away from
        // it.
        return setup.BatchNumberFill switch
        {
            "prddate" or "mnfdate" => byRoute.ThenBy(r => r.ProductionDate).ToList(),
            "indate" => byRoute.ThenBy(r => r.DeliveryDate).ToList(),
            "expdate" => byRoute.ThenBy(r => r.ShelfLifeDate).ToList(),
            "mnfserial" => byRoute.ThenBy(r => r.Info1).ToList(),
            "lotnumber" => byRoute.ThenBy(r => r.Info2).ToList(),
            "location" => byRoute.ThenBy(r => r.Location).ToList(),
            NoBatchNumberFill => byRoute.ToList(),
            _ => byRoute.ThenBy(r => r.DistNumber).ToList(),
        };
    }

    private static int WarehouseTier(WoReservationStockDto row, WoReservationDemandDto line, IReadOnlyList<string> stagingWarehouses)
    {
        bool staging = stagingWarehouses.Contains(row.WarehouseCode);
        bool demand = row.WarehouseCode == line.WarehouseCode;

        // Tier 1 is a staging warehouse that is also the line's warehouse, 2 is another staging
        // warehouse, 3 is the line's own warehouse, and 4 is any other warehouse, which only a
        // priority warehouse lets through.
        return (staging, demand) switch
        {
            (true, false) => 2,
            (true, _) => 1,
            (_, false) => 4,
            _ => 3,
        };
    }

    /// <summary>
    /// Allocation amount of one line from one stock candidate. Serial numbers move one unit each;
    /// other quantities are bounded by what the candidate still offers and by what the line still
    /// requires.
    /// </summary>
    private static decimal TakeFrom(
        WoReservationStockDto candidate,
        StockLedger ledger,
        WoReservationDemandDto line,
        decimal remaining)
    {
        decimal available = ledger.Available(candidate);
        if (line.ManageSerialNumbers == YesFlag)
        {
            // Serial lines move whole units only. A remaining 0.5 or an offer below 1 yields 0, so
            // the candidate is skipped.
            return available >= 1 && remaining >= 1 ? 1 : 0;
        }

        // For non-serial lines, with 7 still required and 5 offered, 5 is taken.
        return Math.Min(available, remaining);
    }

    private static WoReservationRequestDto ReserveRequest(
        WoReservationDemandDto line,
        WoReservationStockDto candidate,
        decimal quantity,
        int docEntry)
    {
        return new WoReservationRequestDto
        {
            WorkOrderId = line.WorkOrderId,
            WorkOrderPositionId = line.WorkOrderPositionId,
            BomLineId = line.BomLineId,
            ItemCode = candidate.ItemCode,
            WarehouseCode = candidate.WarehouseCode,
            Quantity = quantity,
            DistNumber = candidate.DistNumber,
            SysNumber = candidate.SysNumber,
            BinCode = candidate.BinCode,
            Rfid = candidate.Rfid,
            Version = line.Version,
            DocEntry = docEntry,
        };
    }

    private static WoPreAssignOutcome Covered(decimal required, decimal allocated)
    {
        // Only lines with something open get here, so a result of Reserved means full cover.
        if (allocated >= required)
        {
            return WoPreAssignOutcome.Reserved;
        }

        return allocated > 0 ? WoPreAssignOutcome.PartiallyReserved : WoPreAssignOutcome.NotCovered;
    }

    private static WoPreAssignLineResultDto LineResult(WoReservationDemandDto line, decimal required, decimal allocated, WoPreAssignOutcome outcome)
    {
        // Required and Shortage are floored at 0; Allocated is passed through unchanged.
        return new WoPreAssignLineResultDto
        {
            WorkOrderId = line.WorkOrderId,
            WorkOrderPositionId = line.WorkOrderPositionId,
            BomLineId = line.BomLineId,
            ItemCode = line.ItemCode,
            UnitOfMeasure = line.UnitOfMeasure,
            Required = required > 0 ? required : 0,
            Allocated = allocated,
            Shortage = required - allocated > 0 ? required - allocated : 0,
            Outcome = outcome,
            ReasonKey = ReasonKeys.GetValueOrDefault(outcome),
        };
    }

    /// <summary>Translation keys of the non-successful outcomes; reserved lines carry none.</summary>
    private static readonly Dictionary<WoPreAssignOutcome, string?> ReasonKeys = new()
    {
        [WoPreAssignOutcome.Reserved] = null,
        [WoPreAssignOutcome.PartiallyReserved] = "WO_RESERVATION.PRE_ASSIGN.PARTIALLY_RESERVED",
        [WoPreAssignOutcome.NotCovered] = "WO_RESERVATION.PRE_ASSIGN.NOT_COVERED",
        [WoPreAssignOutcome.NothingOpen] = "WO_RESERVATION.PRE_ASSIGN.NOTHING_OPEN",
        [WoPreAssignOutcome.SkippedManualIssue] = "WO_RESERVATION.PRE_ASSIGN.SKIPPED_MANUAL_ISSUE",
        [WoPreAssignOutcome.SkippedBatchNumbersNotAssigned] = "WO_RESERVATION.PRE_ASSIGN.BATCH_NUMBERS_NOT_ASSIGNED",
    };

    /// <summary>
    /// The carrier one reservation is written under: its system number, its distribution number and
    /// the value the row stores as batch number.
    /// </summary>
    private sealed record StockCarrier(int SysNumber, string DistNumber, string BatchNumber);

    /// <summary>
    /// The system settings the assignment reads before the run: the retro switches and the batch
    /// number fill.
    /// </summary>
    private sealed record PreAssignSetup(bool RetroBatchNumbers, bool RetroSerialNumbers, string BatchNumberFill);

    /// <summary>
    /// Availability bookkeeping of one call: what the planning itself takes away from the stock it
    /// has seen, per row and stock level. Rows of the same item, warehouse and batch share the batch
    /// level; rows that also share a load carrier share the carrier level.
    /// </summary>
    private sealed class StockLedger
    {
        private readonly Dictionary<StockKey, LevelAvailability> rows = new();

        /// <summary>What a candidate still offers, planned reservations of this call deducted.</summary>
        public decimal Available(WoReservationStockDto row)
        {
            StockKey key = KeyOf(row);
            if (!rows.TryGetValue(key, out LevelAvailability? level))
            {
                level = Seed(key, row);
                rows[key] = level;
            }

            return level.Offered;
        }

        /// <summary>A row the stock recheck refused: gone for this call.</summary>
        public void Exhaust(WoReservationStockDto row)
        {
            // Available is always called on a candidate before it can be exhausted, so the row is
            // seeded here. Other rows of the same batch keep their levels.
            if (rows.TryGetValue(KeyOf(row), out LevelAvailability? level))
            {
                level.Batch = 0;
                level.Luid = 0;
                level.Detail = 0;
            }
        }

        /// <summary>
        /// A fresh row's levels, capped by every earlier row of the call that holds the same batch
        /// or load carrier.
        /// </summary>
        private LevelAvailability Seed(StockKey key, WoReservationStockDto row)
        {
            // Earlier rows already have this call's allocations deducted. Example: row A of a
            // batch offers 10 and 4 are taken, leaving A.Batch at 6; a later row B of the same
            // batch reads 10 from the view but is seeded with min(10, 6) = 6.
            decimal batch = row.AvailableBatchLevel;
            decimal luid = row.AvailableLuidLevel;
            foreach ((StockKey other, LevelAvailability level) in rows)
            {
                if (other.ItemCode != key.ItemCode
                    || other.WarehouseCode != key.WarehouseCode
                    || other.SysNumber != key.SysNumber)
                {
                    continue;
                }

                batch = Math.Min(batch, level.Batch);
                if (SharesALoadCarrier(other, key))
                {
                    luid = Math.Min(luid, level.Luid);
                }
            }

            return new LevelAvailability(batch, luid, row.AvailableDetailLevel);
        }

        /// <summary>Books a planned reservation against the row and every row sharing its stock.</summary>
        public void Allocate(WoReservationStockDto row, decimal quantity)
        {
            StockKey key = KeyOf(row);
            // Only rows this call has already seeded are adjusted; a row seen later is capped by
            // Seed instead. The allocated row itself is included because it matches its own key.
            foreach ((StockKey other, LevelAvailability level) in rows)
            {
                if (other.ItemCode != key.ItemCode
                    || other.WarehouseCode != key.WarehouseCode
                    || other.SysNumber != key.SysNumber)
                {
                    continue;
                }

                level.Batch -= quantity;
                // A row without an RFID never has its carrier level reduced, because
                // SharesALoadCarrier needs a non-empty RFID.
                if (SharesALoadCarrier(other, key))
                {
                    level.Luid -= quantity;
                }

                // The detail level only drops on rows with the same bin and RFID, that is, the
                // same physical place.
                if (other.Rfid == key.Rfid && other.BinCode == key.BinCode)
                {
                    level.Detail -= quantity;
                }
            }
        }

        /// <summary>
        /// Two rows share a load carrier only when the same non-empty RFID is named.
        /// </summary>
        private static bool SharesALoadCarrier(StockKey other, StockKey key)
        {
            // An empty RFID never links rows, even when both sides are empty.
            return key.Rfid.Length > 0 && other.Rfid == key.Rfid;
        }

        private static StockKey KeyOf(WoReservationStockDto row)
        {
            return new StockKey(row.ItemCode, row.WarehouseCode, row.SysNumber, row.Rfid, row.BinCode);
        }

        private sealed record StockKey(string ItemCode, string WarehouseCode, int SysNumber, string Rfid, string BinCode);

        /// <summary>The three stock levels of one row, as the run has left them.</summary>
        private sealed class LevelAvailability(decimal batch, decimal luid, decimal detail)
        {
            public decimal Batch { get; set; } = batch;
            public decimal Luid { get; set; } = luid;
            public decimal Detail { get; set; } = detail;

            /// <summary>The lowest of the three levels.</summary>
            public decimal Offered => Math.Min(Detail, Math.Min(Luid, Batch));
        }
    }
}
